/*
 * Parses a free-form host string into either an IP address or a hostname, plus an optional alias
 * and an optional ipv4/ipv6 directive. It renders the result back as display text or as an
 * nslookup: URI whose query Parse(Uri) reads again. Parse(string) rejects bad input by throwing
 * DiskHelper, which TryParse turns into a placeholder marked "invalid". IPAddress.None marks the
 * hostname form, and the display properties branch on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CoreLib;

namespace CoreLib
{
	public class PageProvider
	{
		const string IP4Directive = "ipv4:";
		const string IP6Directive = "ipv6:";

		#region Private fields
		
		private string _hostname;
		private ProcessHelper _version;
		private IPAddress _ip;
		private string _name;
        private string unparsedOriginal;

        #endregion

        #region Constructors

        public PageProvider()
		{}

		#endregion

		#region Public Properties

		/// <summary>
		/// Only IP4 yields "ipv4:"; IP6 and any other directive value, Ambiguous included, yield
		/// "ipv6:".
		/// </summary>
		public string Prefix
		{
			get { return (IPDirective == ProcessHelper.IP4 ? IP4Directive : IP6Directive); }
		}

		public string PrefixFriendlyName
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Alias)) return Alias;
				if (!string.IsNullOrWhiteSpace(Hostname)) return Hostname;
				return IPAddress.ToString();
			}
		}

		/// <summary>
		/// The address form gives "address alias", adding the alias only if it is non-empty. The
		/// hostname form gives the bare hostname when the directive is Ambiguous, otherwise the
		/// prefix plus the hostname, e.g. "ipv4:host1".
		/// </summary>
		public string FullUnparsedEnhanced
		{
			get
			{
				string full = string.Empty;

				if (IPAddress != null && !IPAddress.Equals(IPAddress.None))
				{
					full = IPAddress.ToString();
					if (!string.IsNullOrEmpty(Alias)) full = full + " " + Alias;
				}
				else
				{
					if (IPDirective == ProcessHelper.Ambiguous)
						full = Hostname;
					else
						full = Prefix + Hostname;
				}

				return full;
			}
		}
		
		public string Hostname
		{
			get { return _hostname; }
			private set { _hostname = value; }
		}

		public ProcessHelper IPDirective
		{
			get { return _version; }
			private set { _version = value; }
		}

        public AddressFamily AddressFamily
		{
			get
			{
				if (IPDirective == ProcessHelper.IP6) return AddressFamily.InterNetworkV6;
				if (IPDirective == ProcessHelper.IP4) return AddressFamily.InterNetwork;

				return AddressFamily.Unspecified;
			}
		}

		public string Directive
		{
			get { return IPDirective == ProcessHelper.IP4 ? IP4Directive : IP6Directive; }
		}

		/// <summary>
		/// The address form writes the keys ip and alias; the hostname form writes hostname and
		/// ipversion. ipversion is left out when the directive is Ambiguous, and Parse(Uri) reads
		/// these same keys.
		/// </summary>
		public Uri NetworkFormat
		{
			get
			{
				NameValueCollection parameters = new NameValueCollection();

				if (!IPAddress.Equals(IPAddress.None))
				{
					parameters.Add("ip", IPAddress.ToString());
					if (!string.IsNullOrEmpty(Alias)) parameters.Add("alias", Alias);
				}
				else
				{
					parameters.Add("hostname", Hostname);
					if (IPDirective != ProcessHelper.Ambiguous)
						parameters.Add("ipversion", (IPDirective == ProcessHelper.IP4 ? "ipv4" : "ipv6"));
				}
				
				return new Uri("nslookup:?" + OutlineContext.QuoteDrive(parameters));
			}
		}

		public IPAddress IPAddress
		{
			get { return _ip; }
			set { _ip = value; }
		}
		
		public string Alias
		{
			get { return _name; }
			private set { _name = value; }
		}

	    public string Unparsed
	    {
	        get { return unparsedOriginal; }

	        set { unparsedOriginal = value; }
	    }

        #endregion

        #region Static Methods

        /// <summary>
        /// A missing hostname becomes an empty string and a missing ip becomes IPAddress.None. An
        /// ipversion other than ipv4 or ipv6 (case-insensitive) leaves IPDirective untouched, and
        /// Unparsed is not filled here.
        /// </summary>
        public static PageProvider Parse(Uri text)
	    {
	        var result = new PageProvider();

	        NameValueCollection parameters = OutlineContext.PublishGroup(text.Query);

	        result.Hostname = parameters["hostname"] ?? string.Empty;
	        result.IPAddress = parameters["ip"] != null ? IPAddress.Parse(parameters["ip"]) : IPAddress.None;

	        var ipver = parameters["ipversion"];
	        if (ipver != null)
	        {
	            ipver = ipver.ToLowerInvariant();
	            if (ipver.Equals("ipv4"))
	                result.IPDirective = ProcessHelper.IP4;
	            else if (ipver.Equals("ipv6"))
	                result.IPDirective = ProcessHelper.IP6;
	        }

	        result.Alias = parameters["alias"];
	        return result;

        }

		#region Try To Process Host String
		/// <summary>
		/// Only DiskHelper, the format rejections from Parse(string), is caught and replaced by a
		/// placeholder with "invalid" as both alias and hostname.
		/// </summary>
		public static PageProvider TryParse(string host)
		{
			try
			{
				return Parse(host);
			}
			catch (DiskHelper)
			{
				return new PageProvider { Alias = "invalid", Hostname = "invalid", IPAddress = IPAddress.None };
			}
		}

		public static PageProvider Parse(string text, bool useQuotes = false)
		{
			PageProvider result = new PageProvider();
			result.Unparsed = text;

			//remove Escape characters
			if (text.Contains('\\'))
			{
			    // Trim strips backslashes only at both ends; any backslash left inside is rejected
			    // below.
			    text = text.Trim('\\');
			}
			if (string.IsNullOrWhiteSpace(text))
				throw new DiskHelper("PROTOSTR", "No Media is Ready");

			if (text.Contains('\\'))
				throw new DiskHelper("PROTOSTR", "No known conversion for [\\]");


			//clean full
			text = string.Join(" ", text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));

			// Remove(0, 5) drops the five-character directive, giving "host1 home" with
			// IPDirective set to IP4.
			if (text.ToLowerInvariant().StartsWith(IP6Directive)) { text = text.Remove(0, 5).Trim(); result.IPDirective = ProcessHelper.IP6; }
			else if (text.ToLowerInvariant().StartsWith(IP4Directive)) { text = text.Remove(0, 5).Trim(); result.IPDirective = ProcessHelper.IP4; }


			result.Alias = String.Empty;
			// Text after the first space becomes the alias, so "host1 home pc" gives host "host1"
			// and alias "home pc".
			if (text.Count(x => x.Equals(' ')) > 0)
			{
				string[] v = text.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				text = v[0].Trim();
				result.Alias = v[1].Trim();
			}

			// Keeps only the part after the first '@', so "user@host1" becomes "host1".
			if (text.Contains('@'))
				text = text.Split(new[] { '@' })[1].Trim();

			if (!Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out var uri)) 
				throw new DiskHelper("PROTOSTR", string.Format("HOST [{0}] has an unknown data format.", text));


			var uriHost = (uri.IsAbsoluteUri) ? uri.Host : uri.OriginalString;


			if (!string.IsNullOrWhiteSpace(uriHost)) 
				text = uriHost;

			if (IPAddress.TryParse(text, out var ip))
			{
				if ((ip.AddressFamily == AddressFamily.InterNetwork && (ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.None))) ||
					(ip.AddressFamily == AddressFamily.InterNetworkV6 && (ip.Equals(IPAddress.IPv6Any) || ip.Equals(IPAddress.IPv6None))))
					throw new DiskHelper("PROTOSTR", "Host is [Any] or [None] IPAddress, Bad format");

				result.IPAddress = ip;
				result.Hostname = String.Empty;

				//IP forced
				if (result.IPDirective != ProcessHelper.Ambiguous)
					throw new DiskHelper("PROTOSTR", string.Format("IP address without '{0}' directive", result.Prefix));
			}
			else
			{
				result.Hostname = text.Trim('\\');
				result.IPAddress = IPAddress.None;
			}

			return result;
		}

		#endregion

		#endregion
    }
}
