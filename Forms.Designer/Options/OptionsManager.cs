using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Options;

namespace Calrerix.Studio.Options
{
    /// <summary>
    /// Worker with Options.
    /// </summary>
    static class OptionsManager
    {
        /// <summary>
        /// Options information.
        /// </summary>
        private static SortedDictionary<string, OptionsInfoBase> _options;

        /// <summary>
        /// Default options
        /// </summary>
        private static OptionsInfoGroup _defaultOptions;

        /// <summary>
        /// Sandbox
        /// </summary>
        private static IStudioSandbox _sandbox;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        internal static void Initialize(IStudioSandbox sandbox)
        {
            _sandbox = sandbox;
            _options = new SortedDictionary<string, OptionsInfoBase>();
            // Нужно обязательно сначала добавить НАборы с подопциями
            var optsgr = new OptionsInfoGroup("Studio")
            {
                SubOptions = new[]
                {  
                    new OptionsInfo("General", new OptionsStudioControl(sandbox))
                }
            };
            RegisterOptions(_defaultOptions = optsgr);
        }

        /// <summary>
        /// Add section in the dialog options.
        /// </summary>
        /// <param name="optionsInfo">The options information.</param>
        public static void RegisterOptions(OptionsInfoBase optionsInfo)
        {
            if (optionsInfo != null)
                _options[optionsInfo.Title] = optionsInfo;
        }

        /// <summary>
        /// Получить опции
        /// </summary>
        /// <returns></returns>
        public static OptionsInfoBase[] GetOptions()
        {
            var buff = new OptionsInfoBase[_options.Count];
            _options.Values.CopyTo(buff, 0);
            return buff;
        }

        /// <summary>
        /// Создать элемент управления опциями, если ещё не создан
        /// </summary>
        /// <param name="optsInfo">описатель</param>
        private static void LazyCreateControl(OptionsInfo optsInfo)
        {
            if (optsInfo.OptionsControl == null && _sandbox != null)
            {
                optsInfo.OptionsControl = new OptionsStudioControl(_sandbox);
            }
        }
    }
}
