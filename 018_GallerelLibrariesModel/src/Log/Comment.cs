using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Types;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// A comment attached to an event through EventId, with created and changed audit data.
    /// </summary>
    public class Comment : Gallerel.Libraries.Model.Log.Interfaces.LogCreatedChangedItem
    {
        /// <summary>
        /// Unique ID of the comment.
        /// </summary>
        public System.Guid CommentId { get; set; }

        /// <summary>
        /// Unique ID of the event.
        /// </summary>
        public System.Guid EventId { get; set; }

        /// <summary>
        /// The comment text typed in Gallerel.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The item id is CommentId, not the EventId of the event it belongs to.
        /// </summary>
        public override Guid? GetItemId()
        {
            return CommentId;
        }
        public override Types.LogItemTypes GetLogItemType()
        {
            return LogItemTypes.Comment;
        }
    }
}
