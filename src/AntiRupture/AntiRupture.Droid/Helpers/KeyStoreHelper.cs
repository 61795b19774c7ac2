using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

using Java.IO;
using Java.Security;

using Javax.Crypto;
using Javax.Crypto.Spec;

namespace AntiRupture.Droid
{
	/// <summary>
	/// Stores strings in a keystore file in app-private storage, one entry per key and service
	/// pair. Every public call loads, changes and rewrites the whole file.
	/// </summary>
	public class KeyStoreHelper
	{
		public enum ResultCode
		{
			SUCCESS = 0,
			ERROR = 1,
			ITEM_NOT_FOUND = 2
		}

		/// <summary>
		/// Guards each single read or write of the file within this process.
		/// </summary>
		private static readonly object _fileLock      = new object();
		private static readonly char[] _internalPassword = ("KEYSTORE_PASSWORD_PLACEHOLDER").ToCharArray();
		/// <summary>
		/// Renaming this starts from an empty store, and values in the old file are no longer read.
		/// </summary>
		private const           string FILE_NAME        = "BI.AntiRupture.Account";
		public KeyStoreHelper() { }

		private KeyStore LoadKeyStore(Android.Content.Context context)
		{
			var ks = KeyStore.GetInstance(KeyStore.DefaultType);

			try
			{
				lock (_fileLock)
				{
					using (var stream = context.OpenFileInput(FILE_NAME))
					{
						ks.Load(stream, _internalPassword);
					}
				}
			}
			catch (FileNotFoundException)
			{
				// A missing file yields an empty store. The first Set then works, and Get or
				// Delete find nothing instead of failing.
				LoadEmptyKeyStore(ks, _internalPassword);
			}

			return ks;
		}

		private static IntPtr id_load_Ljava_io_InputStream_arrayC;

		/// <summary>
		/// Calls Java load(InputStream, char[]) through JNI with a null stream, which Java defines
		/// as initializing an empty keystore.
		/// </summary>
		private void LoadEmptyKeyStore(KeyStore ks, char[] password)
		{
		    // The method id is looked up once and cached for later calls.
		    if (id_load_Ljava_io_InputStream_arrayC == IntPtr.Zero)
		        id_load_Ljava_io_InputStream_arrayC = JNIEnv.GetMethodID (ks.Class.Handle, "load", "(Ljava/io/InputStream;[C)V");
			IntPtr native_p0 = IntPtr.Zero;
			IntPtr native_p1 = JNIEnv.NewArray (password);
			JNIEnv.CallVoidMethod (ks.Handle, id_load_Ljava_io_InputStream_arrayC, new JValue (native_p0), new JValue (native_p1));
			JNIEnv.DeleteLocalRef (native_p0);
			if (password != null) {
				// Copies the Java array back into the managed array before freeing its local
				// reference.
				JNIEnv.CopyArray (native_p1, password);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		private void Save(KeyStore ks, Context context)
		{
			lock (_fileLock)
			{
				using (var stream = context.OpenFileOutput(FILE_NAME, FileCreationMode.Private))
				{
					ks.Store(stream, _internalPassword);
				}
			}
		}

		private string MakeAlias(string key, string serviceId)
		{
			// Example: key "token" and service "app" give alias "token-app". "a-b" with "c" and
			// "a" with "b-c" both give "a-b-c".
			return key + "-" + serviceId;
		}

		/// <summary>
		/// Removes an entry from the Local Keystore if it exists.
		/// </summary>
		/// <param name="key">A unique name to identify the entry.</param>
		/// <param name="serviceId">Service identifier, this is used to avoid conflicts between other ACME usages.</param>
		/// <param name="context">Android Context</param>
		/// <returns>Operation result.</returns>
		public static ResultCode DeleteValueForKey(string key, string serviceId, Context context)
		{
			KeyStoreHelper ksHelper = new KeyStoreHelper();
			string alias = ksHelper.MakeAlias(key, serviceId);

			try
			{
				var ks = ksHelper.LoadKeyStore(context);
				ks.DeleteEntry(alias);
				ksHelper.Save(ks, context);
			}
			catch (FileNotFoundException)
			{
				// LoadKeyStore already handles a missing file, so this is reached only if
				// FileNotFoundException comes from Save.
				return ResultCode.ITEM_NOT_FOUND;
			}
			catch (Exception)
			{
				return ResultCode.ERROR;
			}

			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Saves a value into the local KeyStore.
		/// </summary>
		/// <param name="key">A unique name to identify the entry.</param>
		/// <param name="value">Value to be saved.</param>
		/// <param name="serviceId">Service identifier, this is used to avoid conflicts between other ACME usages.</param>
		/// <param name="context">Android Context.</param>
		/// <returns>Operation result.</returns>
		public static ResultCode SetValueForKey(string key, string value, string serviceId, Context context)
		{
			KeyStoreHelper ksHelper = new KeyStoreHelper();
			string alias = ksHelper.MakeAlias(key, serviceId);

			try
			{
				// The value is encrypted, and its base64-decoded bytes are kept as the raw bytes
				// of an AES secret-key entry. GetValueForKey reverses both steps.
				var valueInBase64 = CryptographyHelper.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER");
	            var bytes = Android.Util.Base64.Decode(valueInBase64, Base64Flags.Default);

	            var thekey = new SecretKeySpec(bytes, 0, bytes.Length, "AES");
				var entry = new KeyStore.SecretKeyEntry(thekey);
	            var protection = new KeyStore.PasswordProtection(_internalPassword);

	            var ks = ksHelper.LoadKeyStore(context);
	            ks.SetEntry(alias, entry, protection);
				ksHelper.Save(ks, context);
			}
			catch (FileNotFoundException)
			{
				return ResultCode.ITEM_NOT_FOUND;
			}
			catch (Exception)
			{
				return ResultCode.ERROR;
			}

			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Gets a value from the local KeyStore.
		/// </summary>
		/// <param name="key">A unique name to identify the entry.</param>
		/// <param name="serviceId">Service identifier, this is used to avoid conflicts between other ACME usages.</param>
		/// <param name="context">Android Context.</param>
		/// <returns>The stored value, or null.</returns>
		public static string GetValueForKey(string key, string serviceId, Context context)
		{
			KeyStoreHelper ksHelper = new KeyStoreHelper();
			string alias = ksHelper.MakeAlias(key, serviceId);

			try
			{
				var ks = ksHelper.LoadKeyStore(context);
				var pp = new KeyStore.PasswordProtection(_internalPassword);

	            // For a missing alias GetEntry returns null and the property access throws, so the
	            // catch returns null.
	            var thekey = (ks.GetEntry(alias, pp) as KeyStore.SecretKeyEntry).SecretKey;
				var valueInBase64 = Android.Util.Base64.EncodeToString(thekey.GetEncoded(), Base64Flags.Default);

				return CryptographyHelper.Decrypt(valueInBase64, "ENCRYPTION_KEY_PLACEHOLDER");
	        }
			catch (Exception)
			{
				// Null covers a missing entry and any load or decrypt failure alike. Callers
				// cannot tell them apart.
				return null;
			}
		}
	}
}
