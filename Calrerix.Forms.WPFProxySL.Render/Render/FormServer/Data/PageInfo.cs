using Calrerix.Forms.Silverlight.Render.FSDesignService;

namespace Calrerix.Forms.Render.FormServer.Data
{
    public class PageInfo : FSObject
    {
        public double _w;

        public double _h;

        public double Height
        {
            get { return _h; }
            set
            {
                if (_h != value)
                {
                    _h = value;
                    RaisePropertyChanged("Height");
                }
            }
        }

        public double Width
        {
            get { return _w; }
            set
            {
                if (_w != value)
                {
                    _w = value;
                    RaisePropertyChanged("Width");
                }
            }
        }

        internal Silverlight.Render.FSDesignService.PageInfo ToWcf()
        {
            return new Silverlight.Render.FSDesignService.PageInfo
            {
                Height = Height,
                Width = Width
            };
        }

        internal static PageInfo FromWcf(Silverlight.Render.FSDesignService.PageInfo wcfPageInfo)
        {
            return wcfPageInfo == null
                ? null
                : new PageInfo
                {
                    Height = wcfPageInfo.Height,
                    Width = wcfPageInfo.Width
                };
        }

    }
}
