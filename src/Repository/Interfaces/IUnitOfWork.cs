namespace LandeVel.Repository.Interfaces
{
    /// <summary>
    /// The repositories over one shared connection.
    /// </summary>
    public interface IUnitOfWork
    {
        IPostRepository PostRepository { get; }
        IMyListRepository MyListRepository { get; }
        IAuthorRepository AuthorRepository { get; }
        IUserActionRepository UserActionRepository { get; }
    }
}
