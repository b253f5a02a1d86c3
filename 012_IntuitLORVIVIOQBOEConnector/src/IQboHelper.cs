/*
 * Declares the contracts for each side of a sync: POS helpers parse XML into POS entities and
 * write them back, QBO helpers compare and convert QBO and POS entities, and both are also
 * equality comparers.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp.Model;

namespace Intuit.LORVIVIO.QBOEConnector
{
    public interface IPOSHelper<T> : IEqualityComparer<T> where T : POSEntity
    {
        IEnumerable<T> Parse(System.Xml.Linq.XElement xml);
        string Serialize(IEnumerable<T> data);
    }

    public interface IQboHelper<T> : IEqualityComparer<T> where T : QboEntity
    {
        string EntityName { get; }
        bool Compare(POSEntity pos, T oe);
        POSEntity Convert(T source);
        T ConvertBack(POSEntity posEntity);
    }
}namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    using Model;

    public interface IMetadataHelper<out TPos> where TPos : POSEntity, new()
    {
        TPos GetSingleEntityByPosKey(long posKey);
        TPos GetSingleEntityByQboKey(uint qboKey);
    }

    public interface ISynchronizer<T> where T : POSEntity
    {
        /// <summary>
        /// The connector passes its input and callback straight through and returns this string as
        /// its error message.
        /// </summary>
        string Synchronize(string input, IQBOESyncCallback posCallback);
    }
}
