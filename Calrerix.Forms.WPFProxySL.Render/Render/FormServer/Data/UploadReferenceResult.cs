/*
 * Carries the outcome of an upload-reference check as a bindable object: a state, an error message
 * and a string of allowed characters. It converts to and from the WCF UploadReferenceResult proxy,
 * translating the state enum both ways through FSConvert. Unlike the template classes, it has no
 * DataContract attributes and no REST conversion.
 */
namespace Calrerix.Forms.Render.FormServer.Data
{
    public class UploadReferenceResult : FSObject
    {
        private string _allowedChars;
        private string _errorMsg;
        private UploadReferenceState _state;

        /// <summary>
        /// The setters compare with !=, which means value equality for strings and enums, so
        /// assigning an equal value raises no notification.
        /// </summary>
        public string AllowedChars
        {
            get { return _allowedChars; }
            set
            {
                if (_allowedChars != value)
                {
                    _allowedChars = value;
                    RaisePropertyChanged(nameof(AllowedChars));
                }
            }
        }
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                if (_errorMsg != value)
                {
                    _errorMsg = value;
                    RaisePropertyChanged(nameof(ErrorMsg));
                }
            }
        }
        public UploadReferenceState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }

        /// <summary>
        /// Reads the backing fields and maps the state through FSConvert.ToWcf.
        /// </summary>
        internal Silverlight.Render.FSDesignService.UploadReferenceResult ToWcf()
        {
            return new Silverlight.Render.FSDesignService.UploadReferenceResult
            {
                AllowedChars = _allowedChars,
                ErrorMsg = _errorMsg,
                State = FSConvert.ToWcf(_state)
            };
        }

        /// <summary>
        /// Returns null for null input. It sets the fields directly, so no notifications fire, and
        /// the proxy state goes through FSConvert.FromWcf.
        /// </summary>
        internal static UploadReferenceResult FromWcf(Silverlight.Render.FSDesignService.UploadReferenceResult wcfUploadResult)
        {
            if (wcfUploadResult == null) return null;

            return new UploadReferenceResult
            {
                _allowedChars = wcfUploadResult.AllowedChars,
                _errorMsg = wcfUploadResult.ErrorMsg,
                _state = FSConvert.FromWcf(wcfUploadResult.State)
            };
        }
    }
}
