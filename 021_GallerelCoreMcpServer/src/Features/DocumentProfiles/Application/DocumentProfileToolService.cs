/*
 * Maps MCP tool requests about Document Profiles, and the Articles composed from them, onto calls
 * to a profile store, and answers with either a result DTO or a plain-text message. Most public
 * methods first resolve a slug through FindProfile, FindLiveRoot or FindTemplate. They then turn
 * loose request input into store items with MapParts, MapContentParts or MapResolutions, and only
 * after that call a store write with a new sequential Guid. Problems found before a write, and
 * store exceptions of the caught types, come back as strings. After a write, ToProfileDto or
 * ToCompositionDto queries the store again to build the result.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Core.McpServer.Features.Articles.Application;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// The one place where the MCP surface of Document Profiles runs. It works against plain
/// models; the tools are a thin adapter around it.
/// </summary>
/// <remarks>
/// Tag ids are validated before any write, and the profile's parts are verified before any
/// save, so the caller gets a message describing what is wrong instead of an exception.
/// </remarks>
public sealed class DocumentProfileToolService : IDocumentProfileToolService
{
    /// <summary>
    /// Wire names for the part kinds: MapParts accepts only these, after trimming and lowercasing,
    /// and KindName maps the enum back to them. Renaming one changes both what callers must send
    /// and what they read back.
    /// </summary>
    private const string KindContent = "content";
    private const string KindSnippet = "snippet";
    private const string KindGenerated = "generated";

    /// <summary>
    /// The only data source and sink; every lookup, save, compose and preview goes through it.
    /// </summary>
    private readonly IDocumentProfileStore _store;
    /// <summary>
    /// Used only to check tag ids in CreateAsync, UpdateAsync and CreateArticleFromProfileAsync.
    /// What happens on a bad id is up to the validator, since its result is not inspected here.
    /// </summary>
    private readonly IArticleReferenceValidator _validator;

    public DocumentProfileToolService(IDocumentProfileStore store, IArticleReferenceValidator validator)
    {
        _store = store;
        _validator = validator;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<DocumentProfileSummaryDto>> ListAsync(string? search, CancellationToken ct = default)
        => _store.ListProfilesAsync(search, ct);

    /// <inheritdoc />
    public Task<object> GetAsync(string slug, CancellationToken ct = default)
    {
        // A non-null string from FindProfile is already the message for the caller. Otherwise the
        // same variable is reused to hold the profile DTO.
        object? error = FindProfile(slug, out var profile);
        if (error is null)
        {
            error = ToProfileDto(profile!);
        }

        // Nothing is awaited; the result is wrapped synchronously even though ToProfileDto queries
        // the store.
        return Task.FromResult<object>(error);
    }

    /// <inheritdoc />
    public async Task<object> CreateAsync(CreateDocumentProfileRequestDto request, CancellationToken ct = default)
    {
        // A null request throws, unlike the field-level problems below, which come back as text.
        ArgumentNullException.ThrowIfNull(request);
        if (string.IsNullOrWhiteSpace(request.Title))
        {
            return "A title is required.";
        }

        // Runs after the blank-title check but before the title and slug lookups, so tags reach
        // the validator even when the title is later refused.
        await _validator.ValidateTagIdsAsync(request.TagIds, ct);

        var title = request.Title.Trim();
        // The trimmed title is what is checked and stored, and the check is scoped by passing the
        // Profile document type.
        if (!_store.IsTitleAvailable(title, ArticleDocumentType.Profile))
        {
            return "Title '" + title + "' is already in use.";
        }

        // The store derives the slug from the requested value or the title. The wrapper turns an
        // ArgumentException into the returned message, so slug is non-null whenever slugError is
        // null.
        var slugError = ResolveNewSlug(request.Slug, title, out var slug);
        if (slugError is not null)
        {
            return slugError;
        }

        // items stays null when no parts were sent, so the store gets null rather than an empty
        // list.
        List<DocumentProfilePartSaveItem>? items = null;
        if (request.Parts is { Count: > 0 })
        {
            // The existing list is empty, so any partId in the request is refused: a new profile
            // has no parts to refer to.
            var partsError = MapParts(request.Parts, new List<DocumentProfilePart>(), out items);
            if (partsError is not null)
            {
                return partsError;
            }
        }

        // A profile is stored as an Article of type Profile with null Content and empty resource,
        // application and category lists. Only the title, slug and tags come from the request.
        var profile = new Article
        {
            Title = title,
            Slug = slug!,
            Content = null,
            ContentType = ArticleContentType.Asciidoc,
            DocumentType = ArticleDocumentType.Profile,
            IsActive = true,
            IsDeleted = false,
            ArticleTags = ToTags(request.TagIds),
            Resources = new List<Resource>(),
            Applications = new List<Gallerel.Libraries.Model.Config.Application>(),
            Categories = new List<Category>(),
            CustomMetaDatas = null
        };

        // An ArgumentException from the store is reported as refused parts; other exceptions
        // propagate.
        try
        {
            return ToProfileDto(_store.CreateDocumentProfile(profile, items, SequentialGuid.NewSequentialGuid()));
        }
        catch (ArgumentException exception)
        {
            return "Nothing was created; the parts were refused: " + exception.Message;
        }
    }

    /// <inheritdoc />
    public async Task<object> UpdateAsync(UpdateDocumentProfileRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var error = FindProfile(request.Slug, out var profile);
        if (error is not null)
        {
            return error;
        }

        await _validator.ValidateTagIdsAsync(request.TagIds, ct);

        // The slug lookup result is not edited. The record is reloaded with its links and that
        // copy is changed and saved. If it is gone by now, the same not-found text as
        // FindProfile's is returned.
        var live = _store.GetByIdWithLinks(profile!.ArticleId!.Value);
        if (live is null)
        {
            return "No document profile found with slug '" + request.Slug + "'.";
        }

        // Null means leave the title unchanged; a supplied but blank title is refused rather than
        // treated as absent.
        if (request.Title is not null)
        {
            var title = request.Title.Trim();
            if (title.Length == 0)
            {
                return "When supplied, title must not be empty.";
            }

            // The availability check is skipped only when the trimmed title equals the stored one
            // ordinally, so a profile keeps its own title without clashing with itself, while a
            // case-only change is still checked.
            if (!string.Equals(title, live.Title, StringComparison.Ordinal) && !_store.IsTitleAvailable(title, live.DocumentType))
            {
                return "Title '" + title + "' is already in use.";
            }

            live.Title = title;
        }

        if (request.NewSlug is not null)
        {
            // The normalized form is what is compared, checked and stored. An empty result is
            // refused before any store call.
            var newSlug = ArticleSlugHelper.Normalize(request.NewSlug);
            if (newSlug.Length == 0)
            {
                return "When supplied, newSlug must contain at least one letter or digit.";
            }

            // As for the title, an unchanged slug skips the availability check.
            if (!string.Equals(newSlug, live.Slug, StringComparison.Ordinal) && !_store.IsSlugAvailable(newSlug))
            {
                return "Slug '" + newSlug + "' is already in use.";
            }

            live.Slug = newSlug;
        }

        // Null leaves tags untouched, whereas an empty list replaces them with none.
        if (request.TagIds is not null)
        {
            live.ArticleTags = ToTags(request.TagIds);
        }

        try
        {
            // Only ShippedDocumentException becomes a message here; unlike CreateAsync, an
            // ArgumentException from this save propagates.
            var saved = _store.SaveWithAssignments(live, null, SequentialGuid.NewSequentialGuid());
            return ToProfileDto(saved);
        }
        catch (ShippedDocumentException exception)
        {
            return "Nothing was saved: " + exception.Message;
        }
    }

    /// <inheritdoc />
    public Task<object> SetPartsAsync(string slug, IReadOnlyList<DocumentProfilePartInput>? parts, CancellationToken ct = default)
    {
        var error = FindProfile(slug, out var profile);
        if (error is not null)
        {
            return Task.FromResult<object>(error);
        }

        var profileId = profile!.ArticleId!.Value;
        // The current parts are loaded so MapParts can refuse any partId that is not one of them.
        var existing = _store.GetParts(profileId);

        // A null list is treated as empty, so the save still runs with an empty item list rather
        // than being skipped.
        error = MapParts(parts ?? Array.Empty<DocumentProfilePartInput>(), existing, out var items);
        if (error is not null)
        {
            return Task.FromResult<object>(error);
        }

        try
        {
            _store.SaveParts(profileId, items, SequentialGuid.NewSequentialGuid());
        }
        catch (ShippedDocumentException exception)
        {
            return Task.FromResult<object>("Nothing was saved: " + exception.Message);
        }
        catch (ArgumentException exception)
        {
            return Task.FromResult<object>(exception.Message);
        }

        // ToProfileDto re-reads parts from the store, so the DTO shows the saved layout even
        // though profile was loaded before the save. The warnings are also built after the save,
        // so they report Articles left with dangling parts by the new layout.
        return Task.FromResult<object>(new DocumentProfileSaveResultDto(
            ToProfileDto(profile!), BuildDanglingWarnings(profileId)));
    }

    /// <inheritdoc />
    public Task<object> GetCompositionAsync(string slug, CancellationToken ct = default)
    {
        // Any live root document other than a profile is accepted, so templates and snippets pass
        // this lookup too.
        var error = FindLiveRoot(slug, out var article);
        if (error is not null)
        {
            return Task.FromResult<object>(error);
        }

        // Compose is called only when the Article points at a profile. A null from either branch
        // gets the same message pointing to the plain-article tools.
        var composite = article!.DocumentProfileId.HasValue ? _store.Compose(article.ArticleId!.Value) : null;
        if (composite is null)
        {
            return Task.FromResult<object>("'" + slug + "' is not composed from a Document Profile; read it with get_article_by_slug or get_article_markdown.");
        }

        return Task.FromResult<object>(ToCompositionDto(article, composite));
    }

    /// <inheritdoc />
    public async Task<object> CreateArticleFromProfileAsync(CreateArticleFromProfileRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        if (string.IsNullOrWhiteSpace(request.Title))
        {
            return "A title is required.";
        }

        // The order is title present, profile found, tags, title free, slug, template, content
        // parts. The first failure wins and nothing is written before the final store call.
        var profileError = FindProfile(request.ProfileSlug, out var profile);
        if (profileError is not null)
        {
            return profileError;
        }

        await _validator.ValidateTagIdsAsync(request.TagIds, ct);

        var title = request.Title.Trim();
        // Availability is checked for the Article document type here, not Profile as in
        // CreateAsync.
        if (!_store.IsTitleAvailable(title, ArticleDocumentType.Article))
        {
            return "Title '" + title + "' is already in use.";
        }

        var slugError = ResolveNewSlug(request.Slug, title, out var slug);
        if (slugError is not null)
        {
            return slugError;
        }

        var warnings = new List<string>();
        // Case-insensitive, so a variable left unfilled as "Name" in the body and "name" in a
        // section yields one warning.
        var unfilledVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A blank template slug is not an error; template stays null and no sections are added.
        var templateError = FindTemplate(request.TemplateSlug, out var template);
        if (templateError is not null)
        {
            return templateError;
        }

        // Names are matched against the profile's stored parts. If the main-body part is named,
        // its text is also returned as mainBodyPart.
        var contentPartError = MapContentParts(
            request.ContentParts,
            _store.GetParts(profile!.ArticleId!.Value),
            out var contentParts,
            out var mainBodyPart);
        if (contentPartError is not null)
        {
            return contentPartError;
        }

        // A supplied main body takes precedence over the Template's own text.
        var mainBody = request.MainBody ?? mainBodyPart;
        // The template text is used only when neither MainBody nor a main-body content part gave a
        // body. Variables are filled in and whatever remains unresolved is collected for warnings.
        if (template is not null && mainBody is null)
        {
            mainBody = ArticleTemplateVariables.Resolve(template.Content, request.Variables);
            unfilledVariables.UnionWith(ArticleTemplateVariables.FindUnresolved(mainBody));
        }

        // Runs after the caller's parts are mapped, so those parts win by PartId over the
        // template's sections. It must run before the next line because it adds to
        // unfilledVariables and warnings.
        AddTemplateSections(template, profile, contentParts, request.Variables, unfilledVariables, warnings);
        // One warning per distinct unfilled variable name, after any template-profile warning
        // added above.
        warnings.AddRange(unfilledVariables.Select(unfilled => "Template variable '" + unfilled + "' was not supplied and stays as written."));

        // Content falls back to an empty string when neither the request, a main-body part nor the
        // template gave a body.
        var article = new Article
        {
            Title = title,
            Slug = slug!,
            Content = mainBody ?? mainBodyPart ?? string.Empty,
            ContentType = ArticleContentType.Asciidoc,
            DocumentType = ArticleDocumentType.Article,
            DocumentProfileId = profile!.ArticleId,
            SourceTemplateId = template?.ArticleId,
            IsActive = true,
            IsDeleted = false,
            ArticleTags = ToTags(request.TagIds),
            Resources = (request.ResourceIds ?? Array.Empty<int>()).Distinct().Select(id => new Resource { ResourceId = id }).ToList(),
            Applications = new List<Gallerel.Libraries.Model.Config.Application>(),
            Categories = new List<Category>(),
            CustomMetaDatas = null
        };

        Article created;
        try
        {
            // Only ArgumentException becomes a message, reported as refused sections. Other
            // exceptions propagate.
            created = _store.CreateArticleFromProfile(article, contentParts, SequentialGuid.NewSequentialGuid());
        }
        catch (ArgumentException exception)
        {
            return "Nothing was created; the sections were refused: " + exception.Message;
        }

        // If Compose returns null for the new Article, an empty composite holding only its id is
        // used, so ToCompositionDto still builds a result that carries the warnings.
        var composite = _store.Compose(created.ArticleId!.Value)
            ?? new DocumentProfileComposite { ArticleId = created.ArticleId.Value };
        return new CreateArticleFromProfileResultDto(ToCompositionDto(created, composite), warnings);
    }

    /// <inheritdoc />
    public Task<object> UpdateContentPartsAsync(UpdateArticleContentPartsRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var error = FindLiveRoot(request.Slug, out var article);
        if (error is not null)
        {
            return Task.FromResult<object>(error);
        }

        var articleId = article!.ArticleId!.Value;
        // Only Articles tied to a profile have content parts; the others are told to use
        // update_article.
        if (!article.DocumentProfileId.HasValue)
        {
            return Task.FromResult<object>("'" + request.Slug + "' is not composed from a Document Profile; write its text with update_article.");
        }

        // The profile's parts serve both as valid content-part names and as move targets for
        // resolutions.
        var storedParts = _store.GetParts(article.DocumentProfileId!.Value);
        var contentPartError = MapContentParts(request.ContentParts, storedParts, out var contentParts, out var mainBodyPart);
        if (contentPartError is not null)
        {
            return Task.FromResult<object>(contentPartError);
        }

        // The current composite supplies the dangling parts that resolutions may name. If Compose
        // returns null, MapResolutions sees an empty list and refuses any supplied resolution.
        var composite = _store.Compose(articleId);
        // hasProfile is true, so a move without targetPart is refused.
        var resolveError = MapResolutions(request.Resolutions, composite?.DanglingParts, storedParts, hasProfile: true, out var resolutions);
        if (resolveError is not null)
        {
            return Task.FromResult<object>(resolveError);
        }

        // An explicit MainBody beats the main-body part's text. When both are absent,
        // MainBodyContent stays null.
        var save = new DocumentProfileCompositeSaveRequest
        {
            MainBodyContent = request.MainBody ?? mainBodyPart,
            ContentParts = contentParts,
            Resolutions = resolutions
        };

        return Task.FromResult(SaveCompositeOrExplain(article, articleId, save));
    }

    /// <inheritdoc />
    public Task<object> SetArticleProfileAsync(SetArticleDocumentProfileRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var error = FindLiveRoot(request.Slug, out var article);
        if (error is not null)
        {
            return Task.FromResult<object>(error);
        }

        var articleId = article!.ArticleId!.Value;

        // A blank ProfileSlug requests no profile. profileId stays null and the target list stays
        // empty, so a move without targetPart is accepted with a null target, while a move naming
        // one is refused.
        int? profileId = null;
        var profileParts = new List<DocumentProfilePart>();
        if (!string.IsNullOrWhiteSpace(request.ProfileSlug))
        {
            var profileError = FindProfile(request.ProfileSlug, out var profile);
            if (profileError is not null)
            {
                return Task.FromResult<object>(profileError);
            }

            profileId = profile!.ArticleId!.Value;
            profileParts = _store.GetParts(profileId.Value);
        }

        // Preview reports what would dangle under the requested profile id, and only those parts
        // may be named in resolutions.
        var preview = _store.Preview(articleId, profileId);
        var resolveError = MapResolutions(request.Resolutions, preview?.DanglingParts, profileParts, profileId.HasValue, out var resolutions);
        if (resolveError is not null)
        {
            return Task.FromResult<object>(resolveError);
        }

        // ChangeDocumentProfile is set even when DocumentProfileId is null, so the save applies
        // the null as well.
        var save = new DocumentProfileCompositeSaveRequest
        {
            ChangeDocumentProfile = true,
            DocumentProfileId = profileId,
            Resolutions = resolutions
        };

        return Task.FromResult(SaveCompositeOrExplain(article, articleId, save));
    }

    /// <summary>
    /// Shared by the two composite writes. It saves, then reloads the Article so the DTO shows
    /// stored values, and falls back to the passed-in copy if GetById returns null. The three
    /// caught exception types become messages; all others propagate.
    /// </summary>
    private object SaveCompositeOrExplain(Article article, int articleId, DocumentProfileCompositeSaveRequest save)
    {
        try
        {
            var composite = _store.SaveComposite(articleId, save, SequentialGuid.NewSequentialGuid());
            var saved = _store.GetById(articleId) ?? article;
            return ToCompositionDto(saved, composite);
        }
        catch (DanglingContentPartsException exception)
        {
            // Lists each dangling name quoted, e.g. parts Notes and Appendix give "'Notes',
            // 'Appendix'" in the retry hint.
            var names = string.Join(", ", exception.DanglingParts.Select(p => "'" + p.PartName + "'"));
            return "Nothing was saved: " + exception.Message
                + " Retry with resolutions for " + names + ", each with action 'delete' or 'move' (targetPart, placement).";
        }
        catch (ShippedDocumentException exception)
        {
            return "Nothing was saved: " + exception.Message;
        }
        catch (ArgumentException exception)
        {
            return exception.Message;
        }
    }

    /// <summary>
    /// Unlike FindProfile, a blank slug is not an error: it returns null with template null. A
    /// found record must have an id, no parent, not be deleted and be a Template, and every failure
    /// shares one message.
    /// </summary>
    private string? FindTemplate(string? slug, out Article? template)
    {
        template = null;
        if (string.IsNullOrWhiteSpace(slug))
        {
            return null;
        }

        var found = _store.GetBySlug(slug.Trim());
        // (found?.ArticleId) is null covers both a missing record and one without an id, so the
        // later member accesses on found need no null checks.
        if ((found?.ArticleId) is null || found.ParentId is not null || found.IsDeleted || found.DocumentType != ArticleDocumentType.Template)
        {
            return "No template found with slug '" + slug + "'.";
        }

        template = found;
        return null;
    }

    /// <summary>
    /// Adds the Template's sections for the parts the caller did not supply, with the
    /// Template variables resolved; a Template of another profile only adds a warning.
    /// </summary>
    private void AddTemplateSections(
        Article? template,
        Article profile,
        List<DocumentProfileContentPartSave> contentParts,
        IReadOnlyDictionary<string, string>? variables,
        HashSet<string> unfilledVariables,
        List<string> warnings)
    {
        // No template, or a template not tied to any profile, adds nothing and no warning.
        if (template?.DocumentProfileId is null)
        {
            return;
        }

        if (template.DocumentProfileId != profile.ArticleId)
        {
            warnings.Add("Template '" + template.Slug + "' uses another Document Profile; its sections were not applied.");
            return;
        }

        // Ids the caller supplied are collected first so the loop skips those sections rather than
        // overwriting caller text.
        var suppliedIds = contentParts.Select(part => part.PartId).ToHashSet();

        // The template's composite is converted to stored content parts. Each kept section has its
        // variables resolved in place before it joins contentParts.
        foreach (var section in ArticleManager.ToStoredContentParts(_store.Compose(template.ArticleId!.Value)))
        {
            if (suppliedIds.Contains(section.PartId))
            {
                continue;
            }

            section.Content = ArticleTemplateVariables.Resolve(section.Content, variables);
            unfilledVariables.UnionWith(ArticleTemplateVariables.FindUnresolved(section.Content));
            contentParts.Add(section);
        }
    }

    /// <summary>
    /// Checks in order: a blank slug is required, a missing, child or deleted record is not found,
    /// and any other type is not a profile. The lookup uses the trimmed slug but messages echo the
    /// slug as given.
    /// </summary>
    private string? FindProfile(string? slug, out Article? profile)
    {
        profile = null;
        if (string.IsNullOrWhiteSpace(slug))
        {
            return "A document profile slug is required.";
        }

        var found = _store.GetBySlug(slug.Trim());
        if ((found?.ArticleId) is null || found.ParentId is not null || found.IsDeleted)
        {
            return "No document profile found with slug '" + slug + "'.";
        }

        if (found.DocumentType != ArticleDocumentType.Profile)
        {
            return "'" + slug + "' is not a document profile.";
        }

        profile = found;
        return null;
    }

    /// <summary>
    /// Same checks as FindProfile, except the type test is inverted: anything but a Profile passes.
    /// </summary>
    private string? FindLiveRoot(string? slug, out Article? article)
    {
        article = null;
        if (string.IsNullOrWhiteSpace(slug))
        {
            return "A slug is required.";
        }

        var found = _store.GetBySlug(slug.Trim());
        if ((found?.ArticleId) is null || found.ParentId is not null || found.IsDeleted)
        {
            return "No document found with slug '" + slug + "'.";
        }

        if (found.DocumentType == ArticleDocumentType.Profile)
        {
            return "'" + slug + "' is a document profile, not an article.";
        }

        article = found;
        return null;
    }

    /// <summary>
    /// On failure slug is set to empty and the message returned. Callers use slug! only after a
    /// null message.
    /// </summary>
    private string? ResolveNewSlug(string? requested, string title, out string slug)
    {
        try
        {
            slug = _store.ResolveNewSlug(requested, title);
            return null;
        }
        catch (ArgumentException exception)
        {
            slug = string.Empty;
            return exception.Message;
        }
    }

    /// <summary>
    /// Checks inputs in order and stops at the first problem, leaving items null. items is set only
    /// when every input passes. SortOrder comes from position, e.g. three inputs get 0, 1 and 2
    /// whatever their stored order was.
    /// </summary>
    private string? MapParts(
        IReadOnlyList<DocumentProfilePartInput> inputs,
        List<DocumentProfilePart> existing,
        out List<DocumentProfilePartSaveItem>? items)
    {
        items = null;
        var result = new List<DocumentProfilePartSaveItem>();
        // Case-insensitive and on trimmed names, so "Intro" and " intro" count as the same part.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Stored parts without an id cannot be referred to by partId.
        var existingIds = existing.Where(p => p.DocumentProfilePartId.HasValue)
            .Select(p => p.DocumentProfilePartId!.Value).ToHashSet();

        var sortOrder = 0;
        foreach (var input in inputs)
        {
            if (input is null || string.IsNullOrWhiteSpace(input.Name))
            {
                return "Every part needs a name.";
            }

            var name = input.Name.Trim();
            if (!names.Add(name))
            {
                return "Part names must be unique within a profile; '" + name + "' appears twice.";
            }

            // A null kind becomes empty and is refused; " Snippet " is accepted as snippet.
            var kind = (input.Kind ?? string.Empty).Trim().ToLowerInvariant();
            if (kind is not KindContent and not KindSnippet and not KindGenerated)
            {
                return "Part '" + name + "': kind must be 'content', 'snippet' or 'generated'.";
            }

            // A generated part is filled by its sectionKey, so one without a key is refused
            // before any save.
            if (kind == KindGenerated && DocumentProfilePartManager.NormalizeSectionKey(input.SectionKey) is null)
            {
                return "Part '" + name + "': a generated part needs a sectionKey, the name the generator fills it by.";
            }

            // The refusal lists the valid ids in ascending order, e.g. "Valid ids: 3, 7."
            if (input.PartId is not null && !existingIds.Contains(input.PartId.Value))
            {
                return "Part '" + name + "': partId " + input.PartId.Value + " is not a part of this profile. Valid ids: " + string.Join(", ", existingIds.OrderBy(id => id)) + ".";
            }

            int? snippetArticleId = null;
            if (kind == KindSnippet)
            {
                if (string.IsNullOrWhiteSpace(input.Snippet))
                {
                    return "Part '" + name + "': a snippet part needs the snippet's slug.";
                }

                // Unlike FindProfile, this lookup does not require a root record; it needs a live
                // record with an id and the Snippet type.
                var snippet = _store.GetBySlug(input.Snippet.Trim());
                if ((snippet?.ArticleId) is null || snippet.IsDeleted || snippet.DocumentType != ArticleDocumentType.Snippet)
                {
                    return "Part '" + name + "': no live snippet has the slug '" + input.Snippet + "'.";
                }

                snippetArticleId = snippet.ArticleId;
            }

            // SectionKey is stored as given; the normalized form was only used to test presence.
            // Only snippet parts get a SnippetArticleId.
            result.Add(new DocumentProfilePartSaveItem
            {
                DocumentProfilePartId = input.PartId,
                Kind = kind == KindSnippet ? DocumentProfilePartKind.Snippet : (kind == KindGenerated ? DocumentProfilePartKind.Generated : DocumentProfilePartKind.Content),
                Name = name,
                SectionKey = input.SectionKey,
                SnippetArticleId = snippetArticleId,
                SortOrder = sortOrder++,
                IsMasterContentPart = input.IsMainBody ?? false,
                // A generated part is filled, never authored, so it carries no required rule.
                IsRequired = kind == KindContent && (input.IsRequired ?? false)
            });
        }

        items = result;
        return null;
    }

    /// <summary>
    /// Content text may name only the profile's content parts, matched by name; the
    /// main-body part is also returned as the plain Article's text.
    /// </summary>
    private static string? MapContentParts(
        IReadOnlyList<ContentPartInput>? inputs,
        List<DocumentProfilePart> parts,
        out List<DocumentProfileContentPartSave> contentParts,
        out string? mainBody)
    {
        // Both outputs are set before any return, so callers always get a non-null list.
        contentParts = new List<DocumentProfileContentPartSave>();
        mainBody = null;

        // No inputs means no content parts and no main body, which is not an error.
        if (inputs is null)
        {
            return null;
        }

        // Content parts by trimmed name, case-insensitive. Snippet and generated parts, and parts
        // with no id or name, are left out, so naming them is refused. Of two parts sharing a
        // name, the first is used.
        var byName = parts
            .Where(part => part.Kind == DocumentProfilePartKind.Content && part.DocumentProfilePartId.HasValue && !string.IsNullOrWhiteSpace(part.Name))
            .GroupBy(part => part.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        foreach (var input in inputs)
        {
            if (input is null || string.IsNullOrWhiteSpace(input.Part))
            {
                return "Every content part entry needs the part's name.";
            }

            if (!byName.TryGetValue(input.Part.Trim(), out var part))
            {
                return "'" + input.Part + "' is not a content part of this profile. Content parts: " + string.Join(", ", byName.Keys.Select(k => "'" + k + "'")) + ".";
            }

            if (part.IsMasterContentPart)
            {
                // A null content becomes an empty string, so a named main-body part always yields
                // a non-null mainBody. That then beats the template text in
                // CreateArticleFromProfileAsync.
                mainBody = input.Content ?? string.Empty;
            }

            contentParts.Add(new DocumentProfileContentPartSave
            {
                PartId = part.DocumentProfilePartId!.Value,
                Content = input.Content ?? string.Empty,
                ContentType = ArticleContentType.Asciidoc
            });
        }

        return null;
    }

    /// <summary>
    /// Turns resolution inputs into one resolution per matching dangling part and stops at the
    /// first invalid input. targetParts supplies the content parts a move may name.
    /// </summary>
    private static string? MapResolutions(
        IReadOnlyList<DanglingResolutionInput>? inputs,
        List<DocumentProfileDanglingContentPart>? dangling,
        List<DocumentProfilePart> targetParts,
        bool hasProfile,
        out List<DanglingContentPartResolution> resolutions)
    {
        resolutions = new List<DanglingContentPartResolution>();
        // No inputs means no resolutions and no error, even when dangling is null.
        if (inputs is null || inputs.Count == 0)
        {
            return null;
        }

        dangling ??= new List<DocumentProfileDanglingContentPart>();
        // The target profile's content parts by trimmed name, built the same way as in
        // MapContentParts.
        var floaters = targetParts
            .Where(part => part.Kind == DocumentProfilePartKind.Content && part.DocumentProfilePartId.HasValue && !string.IsNullOrWhiteSpace(part.Name))
            .GroupBy(part => part.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        foreach (var input in inputs)
        {
            if (input is null || string.IsNullOrWhiteSpace(input.Part))
            {
                return "Every resolution needs the dangling part's name.";
            }

            // Several dangling parts may share a name. One input then resolves all of them, e.g.
            // two dangling 'Notes' entries give two resolutions with the same action and target.
            var matches = dangling.Where(d => string.Equals((d.PartName ?? string.Empty).Trim(), input.Part.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
            {
                return "'" + input.Part + "' is not a dangling content part. Dangling: " + string.Join(", ", dangling.Select(d => "'" + d.PartName + "'")) + ".";
            }

            var action = (input.Action ?? string.Empty).Trim().ToLowerInvariant();
            if (action is not "delete" and not "move")
            {
                return "Resolution for '" + input.Part + "': action must be 'delete' or 'move'.";
            }

            int? targetPartId = null;
            // A move names a target content part. Without a profile, an absent targetPart is
            // allowed and leaves the target null.
            if (action == "move")
            {
                if (string.IsNullOrWhiteSpace(input.TargetPart))
                {
                    if (hasProfile)
                    {
                        return "Resolution for '" + input.Part + "': a move needs targetPart (a content part of the profile).";
                    }
                }
                else if (floaters.TryGetValue(input.TargetPart.Trim(), out var target))
                {
                    targetPartId = target.DocumentProfilePartId;
                }
                else
                {
                    return "Resolution for '" + input.Part + "': '" + input.TargetPart + "' is not a content part of the target profile.";
                }
            }

            // Placement defaults to append and is checked for delete actions too, though it
            // matters only for moves.
            var placement = (input.Placement ?? "append").Trim().ToLowerInvariant();
            if (placement is not "append" and not "prepend")
            {
                return "Resolution for '" + input.Part + "': placement must be 'append' or 'prepend'.";
            }

            foreach (var danglingPart in matches)
            {
                resolutions.Add(new DanglingContentPartResolution
                {
                    ContentArticleId = danglingPart.ContentArticleId,
                    Action = action == "move" ? DanglingContentPartAction.Move : DanglingContentPartAction.Delete,
                    TargetPartId = targetPartId,
                    Placement = placement == "prepend" ? DanglingContentPartPlacement.Prepend : DanglingContentPartPlacement.Append
                });
            }
        }

        return null;
    }

    /// <summary>
    /// Active Articles composed from the profile's parts with dangling content parts.
    /// </summary>
    private List<string> BuildDanglingWarnings(int profileId)
    {
        var warnings = new List<string>();
        // A null relation list is treated as empty.
        foreach (var relation in _store.GetRelations(profileId) ?? new List<ArticleRelation>())
        {
            // Only live incoming relations of the profile-element kind count as Articles composed
            // from this profile.
            if (relation.Kind != ArticleRelationKind.ProfileElement || relation.Direction != ArticleRelationDirection.Incoming || relation.IsDeleted)
            {
                continue;
            }

            // One Compose call per related Article, so the cost grows with the number of Articles
            // using the profile.
            var composite = _store.Compose(relation.ArticleId);
            var dangling = composite?.DanglingParts;
            if (dangling is { Count: > 0 })
            {
                warnings.Add($"Article '{relation.Title}' ({relation.Slug}) now has {dangling.Count} dangling content part(s): {string.Join(", ", dangling.Select(d => "'" + d.PartName + "'"))}. Resolve them with update_article_content_parts.");
            }
        }

        return warnings;
    }

    /// <summary>
    /// Parts are re-read from the store and sorted by SortOrder. Each snippet part costs one extra
    /// lookup, and a missing snippet record leaves its slug and title null.
    /// </summary>
    private DocumentProfileDto ToProfileDto(Article profile)
    {
        var profileId = profile.ArticleId!.Value;
        var parts = new List<DocumentProfilePartDto>();
        foreach (var part in _store.GetParts(profileId).OrderBy(p => p.SortOrder))
        {
            string? snippet = null;
            string? snippetTitle = null;
            if (part.Kind == DocumentProfilePartKind.Snippet && part.SnippetArticleId.HasValue)
            {
                var snippetArticle = _store.GetById(part.SnippetArticleId.Value);
                snippet = snippetArticle?.Slug;
                snippetTitle = snippetArticle?.Title;
            }

            parts.Add(new DocumentProfilePartDto(
                part.DocumentProfilePartId ?? 0,
                KindName(part.Kind),
                part.Name,
                part.SortOrder,
                part.IsMasterContentPart,
                snippet,
                snippetTitle,
                part.IsRequired,
                part.SectionKey));
        }

        return new DocumentProfileDto(profileId, profile.Title, profile.Slug ?? string.Empty, parts);
    }

    private ArticleCompositionDto ToCompositionDto(Article article, DocumentProfileComposite composite)
    {
        // The profile slug needs a second lookup; it is null when the Article has no profile or
        // that record is not found.
        var profileSlug = composite.DocumentProfileId is null ? null : _store.GetById(composite.DocumentProfileId.Value)?.Slug;

        var parts = (composite.Parts ?? new List<DocumentProfileCompositePart>())
            .OrderBy(p => p.SortOrder)
            .Select(p => new ArticleCompositionPartDto(
                p.Name,
                KindName(p.Kind),
                p.IsMasterContentPart,
                p.Kind == DocumentProfilePartKind.Snippet ? null : p.Content,
                p.SnippetSlug,
                p.IsRequired,
                p.SectionKey))
            .ToList();

        var danglingParts = (composite.DanglingParts ?? new List<DocumentProfileDanglingContentPart>())
            .Select(d => new ArticleDanglingPartDto(d.PartName, d.Content ?? string.Empty))
            .ToList();

        // A required content part with no composed text.
        var missingRequiredParts = (composite.Parts ?? new List<DocumentProfileCompositePart>())
            .Where(p => p.Kind == DocumentProfilePartKind.Content && p.IsRequired)
            .Where(p => string.IsNullOrWhiteSpace(p.IsMasterContentPart ? composite.MainBodyContent : p.Content))
            .OrderBy(p => p.SortOrder)
            .Select(p => p.Name)
            .ToList();

        return new ArticleCompositionDto(
            article.ArticleId ?? composite.ArticleId,
            article.Slug ?? string.Empty,
            article.Title,
            profileSlug,
            composite.DocumentProfileTitle,
            composite.MainBodyContent,
            parts,
            danglingParts,
            missingRequiredParts);
    }

    /// <summary>
    /// Any kind other than Snippet or Generated is reported as content.
    /// </summary>
    private static string KindName(DocumentProfilePartKind kind) => kind switch
    {
        DocumentProfilePartKind.Snippet => KindSnippet,
        DocumentProfilePartKind.Generated => KindGenerated,
        _ => KindContent
    };

    /// <summary>
    /// Null yields an empty list, and duplicates are dropped, e.g. [4, 4, 9] gives two tags with
    /// only their ids set.
    /// </summary>
    private static List<ArticleTag> ToTags(IReadOnlyList<int>? tagIds)
        => (tagIds ?? Array.Empty<int>()).Distinct().Select(id => new ArticleTag { ArticleTagId = id }).ToList();
}
