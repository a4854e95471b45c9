/*
 * Wraps the Stylesheets data context for stylesheet records and keeps records flagged IsSystem
 * from being changed by ordinary saves and deletes. Reads pass straight through: each pair of
 * methods differs only in the true or false flag it hands to the context. Delete and Save load the
 * stored record and throw ShippedDocumentException when a system record would change, and Save
 * lets only MessageTypes through. SaveShipped and MarkShipped are the only paths here that set the
 * system flag. Every write first passes the correlation id through the inherited GetGuid.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System.Transactions;

namespace Gallerel.Libraries.Core;

public class StylesheetManager : BaseManager
{
    /// <summary>
    /// Built from the same connection string and user as the base manager; every query and write in
    /// this class goes through this one context.
    /// </summary>
    private readonly Stylesheets stylesheetContext;

    public StylesheetManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        this.stylesheetContext = new Stylesheets(connectionString, domainUser);
    }

    /// <summary>
    /// GetAll passes true and GetAllActive passes false to the same query, and the paged and count
    /// overloads below follow the same pattern.
    /// </summary>
    public IList<Stylesheet> GetAll()
    {
        return this.stylesheetContext.SelectAll(true);
    }

    public IList<Stylesheet> GetAllActive()
    {
        return this.stylesheetContext.SelectAll(false);
    }

    /// <summary>
    /// Paging and search arguments are forwarded unchanged, and how the context reads them is
    /// decided there; the empty defaults reach it as empty strings.
    /// </summary>
    public IList<Stylesheet> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return this.stylesheetContext.SelectAll(true, numberOfItems, page, s, orderBy);
    }

    public IList<Stylesheet> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return this.stylesheetContext.SelectAll(false, numberOfItems, page, s, orderBy);
    }

    /// <summary>
    /// Takes the same flag and search text as the paged reads, so a caller can pair a total with a
    /// page by passing the same s.
    /// </summary>
    public int CountAll(string s = "")
    {
        return this.stylesheetContext.CountAll(true, s);
    }

    public int CountAllActive(string s = "")
    {
        return this.stylesheetContext.CountAll(false, s);
    }

    public IList<Stylesheet> GetAllForMessageTypeByKey(int messageTypeId, bool includeNameLinks = false)
    {
        return this.stylesheetContext.SelectAllForMessageTypeByKey(messageTypeId, includeNameLinks);
    }

    public IList<Stylesheet> GetLightByMessageType(int messageTypeId, bool includeNameLinks = false)
    {
        return this.stylesheetContext.SelectLightByMessageType(messageTypeId, includeNameLinks);
    }

    [Obsolete("Use GetById")]
    public Stylesheet? GetByKey(int stylesheetId)
    {
        return this.GetById(stylesheetId);
    }

    public Stylesheet? GetById(int stylesheetId)
    {
        return this.stylesheetContext.SelectById(stylesheetId);
    }

    public Stylesheet? GetByName(string name)
    {
        return this.stylesheetContext.SelectByName(name);
    }

    /// <summary>
    /// The check runs only for a non-null stylesheet with an id, and it reads the stored row
    /// instead of trusting IsSystem on the argument. Passing a copy with IsSystem cleared still
    /// throws. A null or id-less argument goes straight to the context.
    /// </summary>
    public virtual void Delete(Stylesheet stylesheet, Guid correlationId)
    {
        if (stylesheet != null && stylesheet.StylesheetId.HasValue)
        {
            ThrowIfSystem(GetById(stylesheet.StylesheetId.Value), "deleted");
        }

        this.stylesheetContext.Delete(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    /// Customer edits go through this method. Edits to shipped stylesheets
    /// are rejected, except changes to the message type links.
    /// </summary>
    public virtual Stylesheet Save(Stylesheet stylesheet, Guid correlationId)
    {
        // With an id this is an update; without one it is an insert, which needs no check because
        // no stored row exists yet.
        if (stylesheet.StylesheetId.HasValue)
        {
            Stylesheet? stored = this.GetById(stylesheet.StylesheetId.Value);
            if (stored != null && stored.IsSystem)
            {
                // The comparison runs before any write, so a rejected edit leaves the database
                // untouched.
                if (ChangesShippedContent(stored, stylesheet))
                {
                    ThrowIfSystem(stored, "edited");
                }

                // Only the message type links are taken from the incoming stylesheet.
                stored.MessageTypes = stylesheet.MessageTypes;
                // Writing the stored object, not the incoming one, means every field outside
                // MessageTypes keeps its stored value, including fields that ChangesShippedContent
                // does not compare.
                return this.stylesheetContext.Update(stored, GetGuid(correlationId));
            }

            // Reached for non-system records and when no stored row was found; in both cases the
            // incoming object is written as given.
            return this.stylesheetContext.Update(stylesheet, GetGuid(correlationId));
        }

        return this.stylesheetContext.Insert(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    /// To be used by the system only when shipping standard documents from
    /// code. Bypasses the shipped-document check.
    /// </summary>
    public virtual Stylesheet SaveShipped(Stylesheet stylesheet, Guid correlationId)
    {
        ArgumentNullException.ThrowIfNull(stylesheet);

        // Computed once so that the write and SetSystem record the same value.
        Guid by = GetGuid(correlationId);
        // If SetSystem throws, Complete is never reached and disposing the scope rolls back the
        // insert or update. As a result, no shipped row is left without its flag.
        using (TransactionScope transactionScope = new(TransactionScopeOption.Required))
        {
            Stylesheet saved = stylesheet.StylesheetId.HasValue
                ? this.stylesheetContext.Update(stylesheet, by)
                : this.stylesheetContext.Insert(stylesheet, by);

            // Uses saved's id because, after an insert, only the returned object carries the new
            // id.
            this.stylesheetContext.SetSystem(saved.StylesheetId!.Value, by);
            transactionScope.Complete();
        }

        // Re-reads after commit so that the result shows the flag set by SetSystem. An inserted
        // stylesheet had no id on the argument, so it is found by name.
        return stylesheet.StylesheetId.HasValue
            ? this.GetById(stylesheet.StylesheetId.Value)!
            : this.GetByName(stylesheet.Name)!;
    }

    /// <summary>
    /// Flags an existing row without touching its content and without a transaction.
    /// </summary>
    public virtual void MarkShipped(int stylesheetId, Guid correlationId)
    {
        this.stylesheetContext.SetSystem(stylesheetId, GetGuid(correlationId));
    }

    /// <summary>
    /// Clears IsDeleted and saves. A missing key leaves stylesheet null, so the next line throws
    /// NullReferenceException.
    /// </summary>
    public Stylesheet Restore(int key, Guid correlationId)
    {
        Stylesheet? stylesheet = this.GetById(key);
        stylesheet!.IsDeleted = false;

        // System records bypass Save: there, the stored IsDeleted of true against the incoming
        // false would count as a shipped-content change and throw.
        return stylesheet.IsSystem
            ? this.stylesheetContext.Update(stylesheet, GetGuid(correlationId))
            : this.Save(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    /// True when the incoming stylesheet differs from the stored one in
    /// anything that is part of the shipped definition.
    /// Line ending differences alone do not count as edits.
    /// </summary>
    public static bool ChangesShippedContent(Stylesheet stored, Stylesheet incoming)
    {
        // Name must match exactly, including case, while Description and Template are compared
        // after line-ending normalization. For example, stored "a\r\nb" and incoming "a\nb" both
        // become "a\nb" and are not an edit.
        return !string.Equals(stored.Name, incoming.Name, StringComparison.Ordinal)
            || !string.Equals(NormalizeText(stored.Description), NormalizeText(incoming.Description), StringComparison.Ordinal)
            || !string.Equals(NormalizeText(stored.Template), NormalizeText(incoming.Template), StringComparison.Ordinal)
            || stored.TemplateType != incoming.TemplateType
            || stored.RenderAsHTML != incoming.RenderAsHTML
            || stored.ContentIsJson != incoming.ContentIsJson
            || stored.IsActive != incoming.IsActive
            || stored.IsDeleted != incoming.IsDeleted;
    }

    private static string NormalizeText(string? text)
    {
        // Replaces CRLF before lone CR; the reverse order would turn "\r\n" into "\n\n". Null
        // becomes empty, so null and "" compare equal.
        return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
    }

    /// <summary>
    /// Does nothing for null or non-system records. With pastAction "deleted", the message reads
    /// "Stylesheet 'X' cannot be deleted. " followed by CloneHint.
    /// </summary>
    private static void ThrowIfSystem(Stylesheet? stored, string pastAction)
    {
        if (stored != null && stored.IsSystem)
        {
            throw new ShippedDocumentException(
                $"Stylesheet '{stored.Name}' cannot be {pastAction}. " +
                $"{ShippedDocumentException.CloneHint}");
        }
    }

    /// <summary>
    /// True only when the context's name lookup returns null; how names match is decided by
    /// SelectByName.
    /// </summary>
    public bool IsNameAvailable(string stylesheetName)
    {
        Stylesheet stylesheetFound = this.stylesheetContext.SelectByName(stylesheetName);

        return stylesheetFound == null;
    }
}
