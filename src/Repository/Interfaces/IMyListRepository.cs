/*
 * Storage operations for post lists: lookup by identifier, listing, writes, bulk import, and
 * fetching lists not yet marked as synced.
 */
using System.Collections.Generic;
using LandeVel.Models;

namespace LandeVel.Repository.Interfaces
{
    public interface IMyListRepository
    {
        MyList GetByIdentifier(string identifier);
        List<MyList> GetLists();
        bool Insert(MyList myList);
        bool Update(MyList myList);
        bool Delete(MyList myList);
        bool DeleteAll();
        bool Import(List<MyList> myLists);
        List<MyList> GetListDontSync();
    }
}
