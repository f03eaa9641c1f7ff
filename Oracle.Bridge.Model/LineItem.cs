/*
 * Describes one line of a sale, with SKU, quantity, subtotal and item name required and the
 * numeric fields carried as digit-only strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Oracle.Bridge.Model
{

    public class LineItem
    {

        
        /// <summary>
        /// Required fails on null and, by default, on an empty string; StringLength alone would
        /// accept both.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string? SKU { get; set; }


        [Required]
        [StringLength(5)]
        [RegularExpression(@"^[0-9]*")]
        public string? Quantity { get; set; }


        [Required]
        [StringLength(12)]
        [RegularExpression(@"^[0-9]*")]
        public string? SubTotal { get; set; }


        [Required]
        [StringLength(24)]
        public string? ItemName { get; set; }


        [StringLength(5)]
        [RegularExpression(@"^[0-9]*")]
        public string? TaxCode { get; set; }


        [StringLength(5)]
        [RegularExpression(@"^[0-9]*")]
        public string? Category { get; set; }


        [StringLength(10)]
        public string? AltNo { get; set; }

    }

}
