/*
 * Defines a DataSet holding a table that pairs user ids with contractor right groups, both stored
 * as integer columns.
 */
using System.Data;

namespace Symfonia.Common.Subjects
{
    public class DSSubjects : DataSet
    {
        /// <summary>The contractor rights groups each user may see.</summary>
        public class UserRightsGroupsDataTable : DataTable
        {
            public UserRightsGroupsDataTable() : base("UserRightsGroups")
            {
                // The user id column is kept as a property, so it can be passed to CCondition
                // without looking it up by name.
                UserIdColumn = Columns.Add("UserId", typeof(int));
                Columns.Add("ContractorRightGroup", typeof(int));
            }

            public DataColumn UserIdColumn { get; }
        }
    }
}
