/*
 * Reads and writes MyList rows through the SQLite connection passed to the constructor. Every
 * method catches its own exceptions, reports them to App Center Crashes and returns a fallback:
 * false for writes, an empty list for queries, and a blank MyList for a failed lookup. Replacing
 * writes go by primary key, so saving a list with an existing Identifier overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeVel.Models;
using LandeVel.Repository.Interfaces;

namespace LandeVel.Repository
{
    [SQLite.Preserve(AllMembers = true)]
    public class MyListRepository : BaseRepository, IMyListRepository
    {
        public MyListRepository(SQLite.SQLiteConnection conn) : base(conn) { }

        public MyList GetByIdentifier(string identifier)
        {
            try
            {
                // Returns null when no row matches; a failed query gives a new, empty MyList
                // instead, so null alone does not signal an error.
                return Connection.Table<MyList>().FirstOrDefault(p => identifier != null && p.Identifier == identifier);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new MyList();
            }
        }

        public List<MyList> GetLists()
        {
            try
            {
                // Lists with Removed set stay in the table but are hidden here; the rest come
                // sorted by Name.
                return Connection.Table<MyList>().Where(l => !l.Removed).OrderBy(l => l.Name)?.ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<MyList>();
            }
        }

        public bool Insert(MyList myList)
        {
            try
            {
                if (myList == null)
                    return false;

                // Unlike Update, this fails on an existing Identifier because of the primary key;
                // the exception is caught and the result is false.
                return Connection.Insert(myList) > 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        
        public bool Update(MyList myList)
        {
            try
            {
                if (myList == null)
                    return false;

                // Inserts the list when its Identifier is new, otherwise overwrites the whole row.
                return Connection.InsertOrReplace(myList) > 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool Delete(MyList myList)
        {
            try
            {
                if (myList == null)
                    return false;

                // Writes the list back like Update rather than deleting the row; it disappears
                // from GetLists only when Removed is true.
                return Connection.InsertOrReplace(myList) > 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        
        public bool DeleteAll()
        {
            try
            {
                // Returns false both on error and when the table was already empty, since zero
                // deleted rows counts as failure.
                return Connection.DeleteAll<MyList>() > 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public bool Import(List<MyList> myLists)
        {
            try
            {
                // Rows are written one at a time with no transaction, so a failure part-way leaves
                // earlier lists saved and returns false; a null list also ends up as false.
                foreach (MyList myList in myLists)
                {
                    if (myList != null)
                        Connection.InsertOrReplace(myList);
                }
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        public List<MyList> GetListDontSync()
        {
            try
            {
                // Lists not yet marked synced, removed ones included, since Removed is not
                // filtered here.
                return Connection.Table<MyList>().Where(p => !p.MylistSync)?.ToList();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new List<MyList>();
            }
        }
    }
}
