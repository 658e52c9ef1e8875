/*
 * Manages a user's saved lists of posts by sending each change first and storing it locally only
 * on failure. Each change marks the list unsynced and, when the app is online, sends it through
 * ApiSyncService. If that send fails or the app is offline, the change goes to the local
 * repository, and the method returns that write's result. A list's posts are kept in one string of
 * post hashes, each followed by a colon, and InsertPostInList and DeletePostFromList edit that
 * string in place. Reads, Import and Update go straight to the repository.
 */
using System;
using System.Collections.Generic;
using MonkeyTools.Helpers;
using SQLite;
using System.Threading.Tasks;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public class MyListService : BaseService, IMyListService
    {
        public MyListService(SQLiteConnection conn): base(conn)
        { }

        public MyList GetByIdentifier(string identifier)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.GetByIdentifier(identifier);
        }

        public List<MyList> GetLists()
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.GetLists();
        }

        public async Task<bool> Insert(MyList myList)
        {
            if (myList == null)
                return false;

            // A list without an identifier gets a new one before it is sent or stored, and the
            // current user is stamped on it on every insert.
            if (string.IsNullOrWhiteSpace(myList.Identifier))
            {
                myList.Identifier = MonkeyTools.Helpers.Util.GetIdentifier();
            }

            myList.UserIdentifier = User.GetUserIdentifier();
            myList.MylistSync = false;

            bool success = false;
            if (App.IsConnected)
            {
                var apiSync = new ApiSyncService(Connection);
                success = await apiSync.SendMyList(myList);
            }

            // A successful send skips the local insert and returns true; otherwise the method
            // returns the result of the repository's insert.
            if (!success)
            {
                var unitOfWork = new UnitOfWork(Connection);
                return unitOfWork.MyListRepository.Insert(myList);
            }

            return success;
        }

        public async Task<bool> InsertPostInList(MyList myList, Post post)
        {
            // Each entry ends with a colon: adding 'b2' to 'a1:' gives 'a1:b2:', and a null Posts
            // gives 'b2:'.
            myList.Posts = myList.Posts + post.Hash + ":"; //Adicionar o Hash no list

            //Marcar para Sincronizar
            myList.MylistSync = false;
            //Tentar salvar no servidor
            bool success = false;
            if (App.IsConnected)
            {
                var apiSync = new ApiSyncService(Connection);
                success = await apiSync.SendMyList(myList);
            }
            //Se Falhar
            if (!success)
            {
                var unitOfWork = new UnitOfWork(Connection);
                return unitOfWork.MyListRepository.Update(myList);
            }

            return success;
        }

        public async Task<bool> Delete(MyList myList)
        {
            //Marcar para Sincronizar
            myList.MylistSync = false;
            // Removed travels with the list so the server receives the deletion; the local row is
            // deleted only when that send does not succeed.
            myList.Removed = true;
            //Tentar salvar no servidor
            bool success = false;
            if (App.IsConnected)
            {
                var apiSync = new ApiSyncService(Connection);
                success = await apiSync.SendMyList(myList);
            }

            //Se Falhar
            if (!success)
            {
                var unitOfWork = new UnitOfWork(Connection);
                return unitOfWork.MyListRepository.Delete(myList);
            }

            return success;
        }

        /// <summary>
        /// Clears the local repository only and makes no server call; with no await inside, it
        /// completes synchronously.
        /// </summary>
        public async Task<bool> DeleteAll()
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.DeleteAll();
        }

        public async Task<bool> DeletePostFromList(MyList myList, Post post)
        {
            // The hash is found as a whole entry, not inside a longer hash: the colon before it
            // (or the start) and the one after it must be there. Length + 1 also drops the
            // trailing colon, e.g. removing "b2" from "a1:b2:c3:" gives "a1:c3:".
            int startIndex = (":" + myList.Posts).IndexOf(":" + post.Hash + ":", StringComparison.Ordinal);

            // The match begins at the colon before the hash, and the added leading colon shifts
            // every index by one, so startIndex is where the hash itself starts in Posts. For
            // example, ':b2:' is at 3 in ':a1:b2:c3:', and 'b2' is at 3 in 'a1:b2:c3:'. Only the
            // first match is removed, and a hash that is not found leaves Posts as it is while the
            // list is still sent or saved.
            if (startIndex >= 0)
                myList.Posts = myList.Posts.Remove(startIndex, post.Hash.Length + 1);

            //Marcar para Sincronizar
            myList.MylistSync = false;
            //Tentar salvar no servidor
            bool success = false;
            if (App.IsConnected)
            {
                var apiSync = new ApiSyncService(Connection);
                success = await apiSync.SendMyList(myList);
            }

            //Se Falhar
            if (!success)
            {
                var unitOfWork = new UnitOfWork(Connection);
                return unitOfWork.MyListRepository.Update(myList);
            }

            return success;
        }

        public async Task<bool> Rename(MyList myList, string newName)
        {
            //Marcar para Sincronizar
            myList.MylistSync = false;
            // The new name is set before sending, so both the server copy and a locally saved
            // fallback carry it.
            myList.Name = newName;
            //Tentar salvar no servidor
            bool success = false;
            if (App.IsConnected)
            {
                var apiSync = new ApiSyncService(Connection);
                success = await apiSync.SendMyList(myList);
            }

            //Se Falhar
            if (!success)
            {
                var unitOfWork = new UnitOfWork(Connection);
                return unitOfWork.MyListRepository.Update(myList);
            }

            return success;
        }
       
        public bool Import(List<MyList> myLists)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.Import(myLists);
        }

        public List<MyList> GetListDontSync()
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.GetListDontSync();
        }

        public bool Update(MyList myList)
        {
            var unitOfWork = new UnitOfWork(Connection);
            return unitOfWork.MyListRepository.Update(myList);
        }
    }
}
