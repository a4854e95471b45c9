/*
 * Holds one message's content and delivery details as plain settable properties: body text, code
 * page, URI, channel, transactional flag, label, file name and a sortBy value.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains message content.
    /// </summary>
    public class MessageContent
    {
        public int CodePage { get; set; }
        public string Uri { get; set; }
        public string Body { get; set; }
        public ChannelType Channel { get; set; }
        public Boolean Transactional { get; set; }
        public string Label { get; set; }
        public string FileName { get; set; }
        public long sortBy { get; set; }
    }
}
