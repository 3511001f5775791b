// Stand-in for the SQLiteNetExtensions package, which no registry here serves. It holds the one
// member the data layer uses: [ForeignKey(typeof(T))], which in sqlite-net only indexes the column.
namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : SQLite.IndexedAttribute
    {
        public Type ForeignType { get; }

        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }
    }
}
