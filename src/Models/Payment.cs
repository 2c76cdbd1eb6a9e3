/*
 * One payment row for a sale, linked by sale_id and keyed by a string id.
 */
using SQLite;
using System;

namespace EASYKASIR.Models
{
    public class Payment
    {
        [PrimaryKey]
        public String payment_id { get; set; }

        public int sale_id { get; set; }

        public string payment_type { get; set; }

        public decimal payment_amount { get; set; }
    }
}
