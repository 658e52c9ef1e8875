/*
 * Holds the SQLite connection that each derived service uses; it is set once in the constructor
 * and cannot be replaced afterwards.
 */
using SQLite;
using LandeVel.Helpers;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public abstract class BaseService
    {
        protected SQLiteConnection Connection { get; private set; }

        public BaseService(SQLiteConnection conn)
        {
            Connection = conn;
        }
    }
}
