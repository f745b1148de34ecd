using Calrerix.Forms.Silverlight.Render.FSDesignService;
using System;

namespace Calrerix.Forms.Render.FormServer.Data
{
    public class MappingTargetSystem : FSObject
    {
        private int _id;
        private string _name;
        private Guid _uid;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public Guid Uid
        {
            get { return _uid; }
            set
            {
                if (_uid != value)
                {
                    _uid = value;
                    RaisePropertyChanged("Uid");
                }
            }
        }

        internal Silverlight.Render.FSDesignService.MappingTargetSystem ToWcf()
        {
            return new Silverlight.Render.FSDesignService.MappingTargetSystem
            {
                Id = Id,
                Name = Name,
                Uid = Uid
            };
        }

        internal static MappingTargetSystem FromWcf(Silverlight.Render.FSDesignService.MappingTargetSystem targetSystem)
        {
            return targetSystem == null ? null : new MappingTargetSystem
            {
                _id = targetSystem.Id,
                _name = targetSystem.Name,
                _uid = targetSystem.Uid
            };
        }

        internal static MappingTargetSystem FromRest(Calrerix.Forms.Render.FormServer.Services.REST.Models.MappingTargetSystem targetSystem)
        {
            return targetSystem == null ? null : new MappingTargetSystem
            {
                _id = 0,
                _name = targetSystem.Name,
                _uid = ParseUid(targetSystem.Uid) 
            };
        }

        internal Services.REST.Models.MappingTargetSystem ToRest()
        {
            return new Services.REST.Models.MappingTargetSystem()
            {
                Name = _name,
                Uid = _uid.ToString()
            };
        }

    }
}
