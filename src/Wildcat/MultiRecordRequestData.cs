/*
 * Carries one bulk operation on items: an operation name, a target parent folder id, and parallel
 * lists of item ids and new names. The single-item constructor wraps its id and name into
 * one-element lists, so both constructors leave ids and newItemNames the same length.
 */
using System.Collections.Generic;
using Elnerex.Wildcat.RestClient.Framework;

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    internal class MultiRecordRequestData
    {
        public string operation;
        public string parentId;
        public List<string> ids;
        public List<string> newItemNames;

        public MultiRecordRequestData(string _operation, string _newParentFolderId, List<string> _ids,
            List<string> _newItemNames)
        {
            operation = _operation;
            parentId = _newParentFolderId;
            ids = _ids;
            newItemNames = _newItemNames;
        }

        public MultiRecordRequestData(string _operation, string _newParentFolderId, string _itemId, string _newItemName)
        {
            operation = _operation;
            parentId = _newParentFolderId;
            ids = new List<string>() {_itemId};
            newItemNames = new List<string>() {_newItemName};
        }
    }
}
