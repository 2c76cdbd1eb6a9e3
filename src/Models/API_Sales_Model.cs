/*
 * Plain data shape for a sale posted to the server, with its payments and line items; status,
 * employee and type codes default to zero.
 */
using System.Collections.Generic;

namespace EASYKASIR.Models
{
    public class API_Sales_Model
    {
        public string api_key;
        public int sale_id;
        public int sale_status = 0;
        public int employee_id = 0;
        public string comment;
        public int sale_type = 0;
        public List<Payment> payments;
        public List<SaleItem> items;
        
    }
}
