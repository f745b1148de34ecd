namespace Calrerix.Forms.Render.FormServer.Data
{
    public class CompileErrorInfo : FSObject
    {
        private int _column;
        private string _errorNumber;
        private string _errorText;
        private string _fileName;
        private int _line;
        private bool _isWarning;

        public int Column
        {
            get { return _column; }
            set
            {
                if (_column != value)
                {
                    _column = value;
                    RaisePropertyChanged("Column");
                }
            }
        }

        public string ErrorNumber
        {
            get { return _errorNumber; }
            set
            {
                if (_errorNumber != value)
                {
                    _errorNumber = value;
                    RaisePropertyChanged("ErrorNumber");
                }
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (_errorText != value)
                {
                    _errorText = value;
                    RaisePropertyChanged("ErrorText");
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        public bool IsWarning
        {
            get { return _isWarning; }
            set
            {
                if (_isWarning != value)
                {
                    _isWarning = value;
                    RaisePropertyChanged("IsWarning");
                }
            }
        }

        public int Line
        {
            get { return _line; }
            set
            {
                if (_line != value)
                {
                    _line = value;
                    RaisePropertyChanged("Line");
                }
            }
        }

        internal Silverlight.Render.FSCompiler.ErrorInfo ToWcf()
        {
            return new Silverlight.Render.FSCompiler.ErrorInfo()
            {
                Column = Column,
                ErrorNumber = ErrorNumber,
                ErrorText = ErrorText,
                FileName = FileName,
                IsWarning = IsWarning,
                Line = Line
            };
        }

        internal static CompileErrorInfo FromWcf(Silverlight.Render.FSCompiler.ErrorInfo wcfErrorInfo)
        {
            return new CompileErrorInfo()
            {
                _column = wcfErrorInfo.Column,
                _errorNumber = wcfErrorInfo.ErrorNumber,
                _errorText = wcfErrorInfo.ErrorText,
                _fileName = wcfErrorInfo.FileName,
                _isWarning = wcfErrorInfo.IsWarning,
                _line = wcfErrorInfo.Line
            };
        }

    }
}
