/*
 * Extends User with process names and a role name, both plain strings.
 */
using ArcAir.Models;

namespace ArcAir.BusinessLogic.Reports.Models {
    public class ReportUser  : User{
        public string ProcessNames { get; set; }
        public string RoleName { get; set; }
       
    }
}
