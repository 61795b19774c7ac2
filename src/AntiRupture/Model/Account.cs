/*
 * Holds one account record as returned by the account queries: selling-address parts, location
 * values and the last rupture status. It also builds a one-line display address from those parts.
 * Assigning null to Last_Rupture_Status__c stores an empty string instead.
 */
using System;

namespace AntiRupture
{
    public class Account
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Fiscal_Id { get; set; }
        public string Selling_Address_Line_1 { get; set; }
        public string Selling_Address_Line_2 { get; set; }
        public string Selling_Address_Number { get; set; }
        public string Selling_Postal_Code { get; set; }
        public string Selling_Province { get; set; }
        public string Selling_City { get; set; }
        public string Selling_State { get; set; }
        public object Selling_Region { get; set; }
        public object Selling_Country { get; set; }
        public string Selling_Geo_Point { get; set; }
        public string Selling_Geo_Distance { get; set; }
        public string Multi_Position { get; set; }
        /// <summary>
        /// Backing field for Last_Rupture_Status__c. It stays null until the first assignment;
        /// after that, any null assigned is turned into string.Empty.
        /// </summary>
        private string _Last_Rupture_Status__c;
        public string Last_Rupture_Status__c
        {
            get
            {
                return this._Last_Rupture_Status__c;
            }
            set
            {
                this._Last_Rupture_Status__c = value == null ? string.Empty : value;
            }
        }
        public DateTime? Last_Rupture_Start_Date__c { get; set; }
        public bool _Sys_Allow_Edit { get; set; }

        public string FullAddress()
        {
            string fullAddress = Selling_Address_Line_1;
            fullAddress += Selling_Address_Number != null ? ", " + Selling_Address_Number : string.Empty;
            fullAddress += Selling_Address_Line_2 != null ? ", " + Selling_Address_Line_2 : string.Empty;
            fullAddress += Selling_City != null ? ", " + Selling_City : string.Empty;
            fullAddress += Selling_State != null ? ", " + Selling_State : string.Empty;
            return fullAddress;
        }

    }
}
