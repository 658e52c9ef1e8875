/*
 * Manages the user's post lists: reads are synchronous, while creating, renaming, deleting and
 * changing a list's posts are asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IMyListService
    {
        MyList GetByIdentifier(string identifier);
        List<MyList> GetLists();
        Task<bool> Insert(MyList myList);
        Task<bool> InsertPostInList(MyList myList, Post post);
        Task<bool> Delete(MyList myList);
        Task<bool> DeleteAll();
        Task<bool> DeletePostFromList(MyList myList, Post post);
        Task<bool> Rename(MyList myList, string newName);
        /// <summary>
        /// Import and Update are the only synchronous writes.
        /// </summary>
        bool Import(List<MyList> myLists);
        List<MyList> GetListDontSync();
        bool Update(MyList myList);
    }
}
