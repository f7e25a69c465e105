using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The rights of the logged user and the roles each user belongs to.
    /// </summary>
    public class Role
    {
        public List<SecurityRoleRight> Rights { get; set; } = new List<SecurityRoleRight>();

        public List<SecurityRoleDataSourceRight> DataSourceRights { get; set; } = new List<SecurityRoleDataSourceRight>();

        /// <summary>
        /// Role names keyed by user ID or user name.
        /// </summary>
        public Dictionary<string, string[]> UserRoles { get; set; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public bool HasAccess(SecurityRoleRight right)
        {
            return Rights.Contains(right);
        }

        public bool HasAccess(SecurityRoleDataSourceRight right)
        {
            return DataSourceRights.Contains(right);
        }

        /// <summary>
        /// True when the user, found by ID or by name, belongs to one of the roles.
        /// </summary>
        public bool UserHasRole(string[] roles, string userInfoID, string userName)
        {
            if (roles == null)
            {
                return false;
            }

            foreach (var key in new[] { userInfoID, userName })
            {
                if (key != null && UserRoles.TryGetValue(key, out var userRoles) && userRoles.Intersect(roles, StringComparer.OrdinalIgnoreCase).Any())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
