/*
 * Fetches target systems and cultures from the form server, opening a new data exchange on each
 * call, and turns the results into arrays. Each target system becomes a new TargetSystem holding
 * only its Uid and Name. Culture names that CultureInfo rejects are dropped.
 */
using Calrerix.Forms.Silverlight.Render.Services;
using Calrerix.Studio.Core.XmlSchema;
using System.Collections.Generic;
using System.Globalization;

namespace Calrerix.XAML.Designer.FSRuntimeService
{
    public class FormServerProxy
    {
        /// <summary>
        /// Shared empty result returned when the service gives a null list, so callers receive an
        /// array instead of null.
        /// </summary>
        private static TargetSystem[] _EmptyTargetSystemArray = new TargetSystem[0];

        public static TargetSystem[] GetTargetSystems()
        {
            var list = FormServices.CreateDataExchange().DesignService.GetMappingTargetSystems();

            if (list != null)
            {
                var array = new TargetSystem[list.Count];

                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = new TargetSystem()
                    {
                        Uid = list[i].Uid,
                        Name = list[i].Name
                    };
                }
                return array;
            }

            return _EmptyTargetSystemArray;
        }

        public static CultureInfo[] GetCultures()
        {
            var list = FormServices.CreateDataExchange().RuntimeService.GetCultures();

            var result = new List<CultureInfo>(list.Count);

            foreach (var item in list)
            {
                try
                {
                    // CultureInfo throws on an unknown name; the empty catch skips that entry, so
                    // the result can be shorter than list.
                    result.Add(new CultureInfo(item));
                }
                catch { }
            }
            return result.ToArray();
        }
    }
}
