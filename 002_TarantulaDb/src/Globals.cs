/*
 * Holds one shared constant, a connection-string template made only of a file path placeholder.
 */
namespace TarantulaDb
{

    //------------------------------------------------------------------------------------------------
    static class Globals
    {
        #region Constants
        public const string CONNSTRING_TEMPLATE = "{filepath}";
        #endregion
    }
}
