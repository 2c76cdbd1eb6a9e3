/*
 * Row model for a sale header keyed by sale_id, with the customer, employee, status, type and the
 * server-side sale id kept as separate columns.
 */
using SQLite;
using System;

namespace EASYKASIR.Models
{
    public class Sale
    {
        [PrimaryKey]
        public int sale_id { get; set; }

        public DateTime sale_time { get; set; }

        public int customer_id { get; set; }

        public int employee_id { get; set; }

        public string comment { get; set; }
        public int sale_status { get; set; }

        public int dinner_table_id { get; set; }

        public int work_order_number { get; set; }

        public int sale_type { get; set; }

        public int server_sale_id { get; set; }
    }
}
