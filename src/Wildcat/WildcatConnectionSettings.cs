using System.IO;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
	/// <summary>Represents a set of connection settings that must be passed into <see cref="WildcatClient.Connect"/> or <see cref="WildcatClient.QueueConnectRequest"/> before a connection can be made.</summary>
	public class WildcatConnectionSettings
	{
		/// <summary>
		/// The base URL used for connection.
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// The path of the certificate to be used.
		/// </summary>
		public string CertificatePath { get; set; }

		/// <summary>
		/// The certificate password.
		/// </summary>
		public string CertificatePassword { get; set; }

		/// <summary>
		/// The name of the internet client used to connect, most likely the name and version of the 
		/// developer's product.
		/// </summary>
		public string ProductName { get; set; }

		/// <summary>
		/// The product's version number.
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// The product's build number.
		/// </summary>
		public string ProductComment { get; set; }

		/// <summary>
		/// The default language for requests. This is used if the user has no preference.
		/// </summary>
		public string AcceptLanguageString { get; set; }

		/// <summary>Validate the settings.</summary>
		/// <param name="assert">Not used.</param>
		/// <returns>True o false indicting if the settings are valid.</returns>
		internal bool Verify(bool assert = true)
		{
			// ProductComment is the only optional setting; every other one must be non-empty.
			var isValid = !string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(CertificatePath) && !string.IsNullOrEmpty(CertificatePassword) &&
				!string.IsNullOrEmpty(ProductName) && !string.IsNullOrEmpty(Version) &&
				!string.IsNullOrEmpty(AcceptLanguageString);
			if (isValid)
			{
				// The certificate file is checked only after the strings pass, so a missing file
				// alone also makes the settings invalid.
				isValid = File.Exists(CertificatePath);
			}
			return isValid;
		}
	}
}
