/*
 * Maps QBO customers to and from POS customers and matches them by first and last name, over a
 * base that treats QBO entities as equal when their Id matches.
 */
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp.Model;

namespace Intuit.LORVIVIO.QBOEConnector
{
	public class QboHelper<T> where T : QboEntity
	{
		public bool Equals(T x, T y)
		{
			// Both arguments are dereferenced, so a null x or y throws.
			return x.Id == y.Id;
		}
		public int GetHashCode(T obj)
		{
			// A null object gets the helper's own hash instead of an Id hash.
			return obj != null ? obj.Id.GetHashCode() : base.GetHashCode();
		}
	}

	public class QboCustomerHelper : QboHelper<Customer>, IQboHelper<Customer>
	{
		public string EntityName
		{
			get { return "customers"; }
		}

		public bool Compare(POSEntity pos, Customer oe)
		{
			// The cast throws InvalidCastException for any POS entity that is not a POSCustomer.
			var posCustomer = (POSCustomer)pos;
			// String == is ordinal and case-sensitive, so names that differ only in case don't
			// match, while two null names do.
			return posCustomer.FirstName == oe.GivenName && posCustomer.LastName == oe.FamilyName;
		}

		public POSEntity Convert(Customer source)
		{
			// Only the names are copied; SID is not set, so the result has no POS key.
			return new POSCustomer
			{
				FirstName = source.GivenName,
				LastName = source.FamilyName
			};
		}

		public Customer ConvertBack(POSEntity posEntity)
		{
			var posCustomer = (POSCustomer)posEntity;
			// Id is not set, so the new Customer has no QBO key.
			return new Customer
			{
				GivenName = posCustomer.FirstName,
				FamilyName = posCustomer.LastName
			};
		}
	}
}
