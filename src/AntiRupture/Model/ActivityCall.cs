/*
 * Plain data record for one activity call: its identifiers, record type, account, owner, start
 * date and status.
 */
using System;
namespace AntiRupture
{
    public class ActivityCall
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Record_Type_Name { get; set; }
        public string Account_Name { get; set; }
        public string Account_Id { get; set; }
        public string Owner_Name { get; set; }
        public DateTime Start_Date { get; set; }
        public string Status { get; set; }
    }
}
