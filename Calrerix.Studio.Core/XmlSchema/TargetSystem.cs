/*
 * A target system identified by an optional Guid and a name, which raises a change notification
 * for each edit and for the derived IsEmpty flag.
 */
using System;
using System.ComponentModel;
namespace Calrerix.Studio.Core.XmlSchema
{
	public class TargetSystem : INotifyPropertyChanged
	{
		private Guid? _uid;
		private String _name;
		public Guid? Uid
		{
			get { return _uid; }
			set
			{
				if (value != _uid)
				{
					_uid = value;
					OnPropertyChanged("Uid");
					OnPropertyChanged("IsEmpty");
				}
			}
		}
		public String Name
		{
			get { return _name; }
			set
			{
				if (value != _name)
				{
					_name = value;
					OnPropertyChanged("Name");
					OnPropertyChanged("IsEmpty");
				}
			}
		}
		public bool IsEmpty
		{
			get
			{
				// Empty only when the Guid is missing or Guid.Empty and the name is null or empty;
				// a name alone makes it non-empty.
				return (!_uid.HasValue || _uid.Value == Guid.Empty) && (String.IsNullOrEmpty(_name));
			}
		}
		public override bool Equals(object obj)
		{
			var ts = obj as TargetSystem;
			if (ts == null) return false;
			return _uid == ts.Uid && _name == ts.Name;
		}
		public override int GetHashCode()
		{
			// Uses only the name, which stays consistent with Equals because equal systems always
			// have equal names.
			return (_name == null) ? 0 : _name.GetHashCode();
		}
		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
