using Calrerix.Forms.Silverlight.Render.FSCompiler;
using System.Linq;

namespace Calrerix.Forms.Render.FormServer.Data
{
    public class CompileResult : FSObject
    {
        private byte[] _assemblyRawData;
        private CompileErrorInfo[] _errors;

        public byte[] AssemblyRawData
        {
            get { return _assemblyRawData; }
            set
            {
                if (_assemblyRawData != value)
                {
                    _assemblyRawData = value;
                    RaisePropertyChanged("AssemblyRawData");
                }
            }
        }

        public CompileErrorInfo[] Errors
        {
            get { return _errors; }
            set
            {
                if (_errors != value)
                {
                    _errors = value;
                    RaisePropertyChanged("Errors");
                }
            }
        }

        internal Silverlight.Render.FSCompiler.CompileResult ToWcf()
        {
            return new Silverlight.Render.FSCompiler.CompileResult
            {
                AssemblyRawData = AssemblyRawData,
                Errors = Errors?.Select(e => e.ToWcf()).ToArray()
            };
        }

        internal static CompileResult FromWcf(Silverlight.Render.FSCompiler.CompileResult wcfCompileResult)
        {
            if (wcfCompileResult == null) return null;
            return new CompileResult
            {
                _assemblyRawData = wcfCompileResult.AssemblyRawData,
                Errors = wcfCompileResult.Errors?.Select(e => CompileErrorInfo.FromWcf(e)).ToArray()
            };
        }

    }

}
