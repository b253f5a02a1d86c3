/*
 * Defines plain data classes for document payloads with no logic. Documnet wraps CommonAttributes,
 * which holds a name, a type, a flag and a transaction id. PayAPIAttributes carries an id plus a
 * document-service id and location.
 */
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Xml.XPath;
using System.Windows;
using System.Web.Security;
using System.Security.Cryptography;

using ZenvoVel.Logging;
using Autofac;
using Intuit.LORVIVIO.OAuthHelper;

namespace QBPOSShell.CloudSync
	{
	public class CommonAttributes
		{
		public string name { get; set; }
		public string documentType { get; set; }
		public bool is7216 { get; set; }
		public string TxnID { get; set; }
		}
	public class PayAPIAttributes
		{
		public string id { get; set; }
		public string documentServiceId { get; set; }
		public string documentServiceLocation { get; set; }

		}
	public class Documnet
		{
		/// <summary>
		/// A public field rather than a property, and it stays null until assigned.
		/// </summary>
		public CommonAttributes commonAttributes;
		}
	}
