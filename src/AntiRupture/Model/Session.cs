/*
 * Keeps one process-wide session holding the signed-in user's credentials, the cached product and
 * brand lists with their sync times, device and app descriptors, and the language code.
 * GetInstance creates that session lazily with an empty User. Clear drops the shared reference so
 * the next GetInstance starts from scratch. Products and Brands pass both what is stored and what
 * is returned through CloneHelper.CloneWithJSON. Autorization turns the stored username and
 * password into the Basic credential that RestService puts on every request.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AntiRupture
{
    public class Session
    {
		/// <summary>
		/// The shared instance; null before the first GetInstance and again after Clear.
		/// </summary>
		static Session instance;

        private List<Product> _Products;
        private List<Product> _Brands;

		private Session() { }

		/// <summary>
		/// UserInfo is created together with the instance, so callers such as RestService.DoLogin
		/// can set Username and Password without a null check.
		/// </summary>
		public static Session GetInstance()
		{
                if (instance == null)
                {
                    instance = new Session();
                    instance.UserInfo = new User();
                }
                return instance;
		}

        /// <summary>
        /// Returns null when nothing has been stored; otherwise returns the result of CloneWithJSON
        /// on the stored list. The setter stores CloneWithJSON of the assigned value.
        /// </summary>
        public List<Product> Products
        {
            get
            {
                if (this._Products == null) { return null; }
                return CloneHelper.CloneWithJSON<List<Product>>(this._Products); 
            }
            set { this._Products = CloneHelper.CloneWithJSON<List<Product>>(value); }
        }

        public DateTime LastProductSynchronize { get; set; }

        public List<Product> Brands
        {
            get
            {
                if (this._Brands == null) { return null; }
                return CloneHelper.CloneWithJSON<List<Product>>(this._Brands);
            }
            set { this._Brands = CloneHelper.CloneWithJSON<List<Product>>(value); }
        }

        public DateTime LastBrandSynchronize { get; set; }

        public User UserInfo { get; set; }


        /// <summary>
        /// Formats "username:password", encodes it as UTF-8 and then as Base64. Example: "ana" and
        /// "x1" give "ana:x1", which becomes "YW5hOngx".
        /// </summary>
        public string Autorization
        {
            get
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", this.UserInfo.Username, this.UserInfo.Password)));
            }
        }
        public string SourcePlatform { get; set; }
        public string SourceOS { get; set; }
        public string SourceDeviceModel { get; set; }

        public string LanguageIsoCode { get; set; }
        
        public string AppName { get; set; }
        public string AppVersion { get; set; }

        /// <summary>
        /// Only the static reference is cleared; any caller still holding the old Session object
        /// keeps its data.
        /// </summary>
        public void Clear()
        {
            instance = null;
        }

    }
}
