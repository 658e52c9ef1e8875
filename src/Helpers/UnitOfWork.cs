/*
 * Gives four repositories that share one SQLiteConnection. Each repository is created on first
 * access and cached, so later reads return the same object. Dispose disposes the shared
 * connection, which every repository created here depends on.
 */
using SQLite;
using System;
using LandeVel.Repository;
using LandeVel.Repository.Interfaces;

namespace LandeVel.Helpers
{
    public class UnitOfWork : IUnitOfWork, IDisposable
      {
        private SQLiteConnection _conn;
        private IPostRepository _postRepository;
        private IMyListRepository _myListRepository;
        private IAuthorRepository _authorRepository;
        private IUserActionRepository _userActionRepository;

        public UnitOfWork(SQLiteConnection conn)
        {
            // The connection is stored as given; this class takes over its disposal.
            _conn = conn;
        }

        /// <summary>
        /// Built on first access and then cached, so every later read returns the same repository.
        /// </summary>
        public IPostRepository PostRepository => _postRepository ?? (_postRepository = new PostRepository(_conn));
        public IMyListRepository MyListRepository => _myListRepository ?? (_myListRepository = new MyListRepository(_conn));
        public IAuthorRepository AuthorRepository => _authorRepository ?? (_authorRepository = new AuthorRepository(_conn));
        public IUserActionRepository UserActionRepository => _userActionRepository ?? (_userActionRepository = new UserActionRepository(_conn));

        public void Dispose()
        {
            // Disposing closes the connection for every cached repository, so none of them should
            // be used afterwards.
            _conn?.Dispose();
        }
    }
}
