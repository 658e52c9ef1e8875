using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace LandeVel.Models
{
    /// <summary>
    /// Base of the stored entities: Hash is the primary key, and properties that the UI watches
    /// raise PropertyChanged through SetProperty.
    /// </summary>
    public abstract class BaseEntity : INotifyPropertyChanged
    {
        [PrimaryKey, Unique]
        public string Hash { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
