/*
 * One permission record, where a string ID annotated as required key ties a user and a data item
 * to six integer action flags.
 */
using System.ComponentModel.DataAnnotations;

namespace TBWebLib
{
    public class AspNetUserPermission
    {
        [Required]
        [Key]
        [Display(Name = "ID")]
        public string ID { get; set; }

        public string DataID { get; set; }
        public string DataName { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// Flags are plain ints with no range check here, so any integer value is accepted.
        /// </summary>
        public int IsCreate { get; set; }
        public int IsRead { get; set; }
        public int IsUpdate { get; set; }
        public int IsDelete { get; set; }
        public int IsCancel { get; set; }
        public int IsExport { get; set; }

    }//AspNetUserPermission
}
