/*
 * User account record with profile fields, credentials and activity statistics. Its name property
 * swaps null for an empty string.
 */
using Newtonsoft.Json;
using System;

namespace AntiRupture
{
    public class User
    {
        public string Id { get; set; }

        private string _Name;
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // A null assignment is stored as string.Empty, so a Name set to null reads back as
                // "". An unset Name is still null.
                this._Name = value == null ? string.Empty : value;
            }
        }

        public string Username { get; set; }
        public string Email { get; set; }
        public string Nick_Name { get; set; }
        public string Password { get; set; }
        public int Number_of_Activities__c { get; set; }
        /// <summary>
        /// Nullable, so a user with no recorded activity can have no start date.
        /// </summary>
        public DateTime? Last_Activity_Start_Date__c { get; set; }
        public int Rupture_Report_Ranking__c { get; set; }
    }
}
