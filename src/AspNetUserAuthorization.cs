/*
 * The resource given to authorization checks. DataID names the protected data set, and
 * AspNetUserAuthorizationCrudHandler matches it against the userpermission table; Name and Group
 * only describe it.
 */
using Microsoft.AspNetCore.Authorization;
using System.ComponentModel.DataAnnotations;

namespace TBWebLib
{
    public class AspNetUserAuthorization : IAuthorizationRequirement
    {
        [Required]
        [Key]
        [Display(Name = "DataID")]
        public string DataID { get; set; }

        [Required]
        [Display(Name = "Resource name")]
        public string Name { get; set; }

        [Display(Name = "Group")]
        public string Group { get; set; }

    }
}
