/*
 * A view model for one login account as the pages show and edit it: its identity, contact data,
 * role and lock state. Data annotations drive validation and display labels. PermissionList
 * carries the account's rights per resource as AspNetUserPermission rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TBWebLib
{
    public class AspNetLogin
    {
        [Required]
        [Key]
        [Display(Name = "ID")]
        public string ID { get; set; }
        [Required]
        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }
        [Required]
        [Display(Name = "User name")]
        public string UserName { get; set; }
        [Display(Name = "Phone number")]
        public string PhoneNumber { get; set; }
        [Required]
        [Display(Name = "Role")]
        public string Role { get; set; }
        [Display(Name = "Lock")]
        public int Locked { get; set; }

        [Display(Name = "Lock status")]
        public string LockStatusText { get; set; }
        public ICollection<AspNetUserPermission> PermissionList { get; set; }

    }//AspNetLogin
}
