/*
 * Holds Portuguese message texts for exceptions, grouped by area: posts, podcasts, user actions
 * and lists. Apart from the two properties, every member is a public static field with an
 * initializer, so any code can replace a text at runtime.
 */
namespace LandeVel.Helpers
{
    public static class ExceptionsStrings
    {
        #region UserActions
        /// <summary>
        /// These two have no initializer, so they stay null until code in the same assembly assigns
        /// them through the internal setter.
        /// </summary>
        public static string UserActionListNull { get; internal set; }
        public static string UserActionNull { get; internal set; }
        #endregion

        #region PostExceptions
        public static string TitleNull = "Postagem com titulo nulo";
        public static string DateNull = "Postagem com data nulo";
        public static string ImageNull = "Postagem não contem imagem";
        public static string LinkNull = "Postagem com link nulo";
        public static string ContentNull = "Postagem sem conteudo";
        public static string HashNull = "Hash nulo";
        public static string BlogNull = "Blog Nulo";
        public static string ExcerptNull = "Postagem com Excertp nulo";
        public static string SlugNull = "Postagem com Slug nulo";
        public static string NameAuthorNull = "Autor com nome nulo";
        public static string AuthorHashNull = "Hash de autor está nulo";
        #endregion

        #region Podcasts
        public static string NotSetPodcastList = "Lista de podcast não foi instanciada corretamente";
        public static string SpeedInvalid = "Velocidade de reprodução invalida";
        public static string PositionInvalid = "Posição de reprodução invalida";
        #endregion

        #region UserActions
        /// <summary>
        /// This second UserActions region uses fields with literal texts, unlike the two
        /// null-by-default properties above.
        /// </summary>
        public static string IdentifierActionInvalid = "Identifier de ação nulo";
        public static string IdentifierUserInvalid = "Identifier de usuario nulo";
        public static string PostHashInvalid = "Hash de post na ação invalido";
        public static string PlaybackInvalid = "Tempo de execução menor que 0";
        #endregion

        #region MyList
        public static string InvalidId = "ID inválido";
        public static string PostAllreadyInList = "Post já está inserido nesta lista";
        public static string PostNotInList = "Post não está inserido nesta lista";
        public static string InvalidName = "Nome para lista inválido";
        #endregion Mylist
    }
}
