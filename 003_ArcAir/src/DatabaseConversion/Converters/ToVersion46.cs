/*
 * Passes 46 to the SqlFileConverter base and binds two parameters for its script: the target
 * version and the IsActiveColumnPreviousVersions text as the description.
 */
using System.Data.SQLite;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion46 : SqlFileConverter
    {
        public ToVersion46() : base(46) { }

        protected override void AddSqlParameters(SQLiteCommand sqLiteCommand)
        {
            sqLiteCommand.Parameters.Add(new SQLiteParameter(AcConstants.Version, TargetVersion));
            sqLiteCommand.Parameters.Add(new SQLiteParameter(AcConstants.DescriptionColumnHeader, AcConstants.IsActiveColumnPreviousVersions));
        }
    }
}
