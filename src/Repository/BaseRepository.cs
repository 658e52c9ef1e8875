/*
 * Holds the SQLite connection that derived repositories query, set once by the constructor.
 */
namespace LandeVel.Repository
{
    [SQLite.Preserve(AllMembers = true)]
    public abstract class BaseRepository
    {
        protected SQLite.SQLiteConnection Connection { get; private set; }

        public BaseRepository(SQLite.SQLiteConnection conn)
        {
            Connection = conn;
        }
    }
}
