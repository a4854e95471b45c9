/*
 * Masks webhook secrets and the AI API key before settings are read out, and on save puts the
 * stored secret back in place of a returned mask. MaskForRead and RestoreMasked come in pairs, one
 * pair per settings kind. A caller masks the copy it sends out, then restores the incoming copy
 * against the unmasked stored copy before saving. The helpers read and write the single secret
 * field of a basic or client-credentials authentication, so other authentication kinds are never
 * masked or restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// Guards the credentials of the System Parameters that carry secrets
/// (Resend webhooks and the AI API key).
///
/// Every secret is masked before a document is read out, so a document sent
/// back for saving can carry the mask literally.
///
/// RULE, enforced on every save: the mask string is never accepted as a real secret.
///
///   Webhooks   a masked secret is restored only for a webhook whose URI is unique
///              among the incoming webhooks and matches exactly one stored webhook
///              with the same authentication type and token endpoint and a saved secret.
///   AiSettings a masked key is restored only when a key is stored.
///
/// If neither holds the save fails.
/// </summary>
public static class SystemParameterSecrets
{
    /// <summary>The mask string; never a valid secret.</summary>
    public const string Mask = "********";

    // --- Resend webhooks -------------------------------------------------

    /// <summary>
    /// Masks every secret of <paramref name="settings"/> for read.
    /// </summary>
    public static void MaskForRead(ResendWebhookSettings settings)
    {
        // Webhooks skips null entries and entries without an Authentication, so those pass through
        // untouched.
        foreach (ResendWebhookSettings_WebHooks webhook in Webhooks(settings))
        {
            // Empty or whitespace secrets stay as they are, so a read still shows that no secret
            // is set; other authentication kinds give a null secret and are skipped.
            if (!String.IsNullOrWhiteSpace(Secret(webhook.Authentication)))
            {
                SetSecret(webhook.Authentication, Mask);
            }
        }
    }

    /// <summary>
    /// Resolves the masks of <paramref name="incoming"/> against the real,
    /// unmasked <paramref name="stored"/> settings, in place.
    ///
    /// Throws if a masked secret has no safe source.
    /// </summary>
    public static void RestoreMasked(ResendWebhookSettings incoming, ResendWebhookSettings stored)
    {
        // Both lists are materialised so the counts below can scan them again on every pass while
        // secrets are rewritten in place.
        List<ResendWebhookSettings_WebHooks> saved = Webhooks(incoming).ToList();
        List<ResendWebhookSettings_WebHooks> persisted = Webhooks(stored).ToList();

        // Only secrets equal to the mask after trimming are resolved; a real or empty secret is
        // saved as sent.
        foreach (ResendWebhookSettings_WebHooks webhook in saved.Where(w => IsMask(Secret(w.Authentication))))
        {
            string field = SecretField(webhook.Authentication);

            // The count includes the webhook itself, so 1 means its URI is unique among the
            // incoming webhooks; two incoming webhooks on one URI would make the stored secret
            // ambiguous.
            if (saved.Count(w => ResendWebhookSettings_WebHooks.IsSameUri(w.URI, webhook.URI)) != 1)
            {
                throw Refused(webhook, field, $"more than one webhook has the same URI '{webhook.URI}'");
            }

            List<ResendWebhookSettings_WebHooks> sharing = persisted.Where(
                s => ResendWebhookSettings_WebHooks.IsSameUri(s.URI, webhook.URI)).ToList();

            // Zero stored webhooks with that URI, or more than one, both give null, so the check
            // below refuses the save.
            Authentication unmasked = sharing.Count == 1 ? sharing[0].Authentication : null;

            // The type comparison runs before SameTokenEndpoint, which relies on it to cast the
            // incoming authentication. A basic password is never copied into client credentials or
            // the reverse, and an empty stored secret cannot stand in for the mask.
            if (unmasked is null
                || unmasked.GetType() != webhook.Authentication.GetType()
                || !SameTokenEndpoint(unmasked, webhook.Authentication)
                || String.IsNullOrWhiteSpace(Secret(unmasked)))
            {
                throw Refused(webhook, field, $"no {field} is stored for its URI and authentication");
            }

            // Overwrites the mask on the incoming object, which the caller then saves.
            SetSecret(webhook.Authentication, Secret(unmasked));
        }
    }

    // --- AI API key ------------------------------------------------------

    /// <summary>
    /// Masks the API key of <paramref name="settings"/> for read.
    /// </summary>
    public static void MaskForRead(AiSettings settings)
    {
        // Null settings or Config are left alone, and an empty key stays empty.
        if (settings?.Config is not null && !String.IsNullOrWhiteSpace(settings.Config.ApiKey))
        {
            settings.Config.ApiKey = Mask;
        }
    }

    /// <summary>
    /// Resolves the mask of an incoming API key against the real, unmasked
    /// <paramref name="storedKey"/>, in place.
    ///
    /// Throws if the incoming key is masked and no key is stored.
    /// </summary>
    public static void RestoreMasked(AiSettings incoming, string storedKey)
    {
        // A key that is not the mask, including an empty or newly typed one, is kept as sent.
        if (incoming?.Config is null || !IsMask(incoming.Config.ApiKey))
        {
            return;
        }

        if (String.IsNullOrWhiteSpace(storedKey))
        {
            throw new ArgumentException("ApiKey is masked but no key is stored; enter the key.", "ApiKey");
        }

        incoming.Config.ApiKey = storedKey;
    }

    // --- Helpers ---------------------------------------------------------

    private static ArgumentException Refused(ResendWebhookSettings_WebHooks webhook, string field, string reason) =>
        new ArgumentException(
            $"The {field} of webhook '{webhook.DisplayName}' is masked, but {reason}; enter the {field}.", field);

    private static IEnumerable<ResendWebhookSettings_WebHooks> Webhooks(ResendWebhookSettings settings)
    {
        if (settings?.Webhooks is not null)
        {
            return settings.Webhooks.Where(w => w?.Authentication is not null);
        }

        return [];
    }

    /// <summary>
    /// Trims before an ordinal comparison, so the mask with surrounding spaces still counts, while
    /// any other length or character does not.
    /// </summary>
    private static bool IsMask(string secret) =>
        secret is not null && String.Equals(secret.Trim(), Mask, StringComparison.Ordinal);

    // The token endpoint is part of what a ClientCredentialsAuth secret is: a masked
    // secret may only be restored against a stored authentication with the same endpoint,
    // otherwise saving a webhook for a different issuer would leak its secret to a new endpoint.
    private static bool SameTokenEndpoint(Authentication stored, Authentication incoming) =>
        stored is not ClientCredentialsAuth storedOauth
        || String.Equals(storedOauth.OpenIdEndpointConfiguration, ((ClientCredentialsAuth)incoming).OpenIdEndpointConfiguration, StringComparison.Ordinal);

    /// <summary>
    /// This name appears in the error message and is also the exception's parameter name.
    /// </summary>
    private static string SecretField(Authentication authentication) =>
        authentication is ClientCredentialsAuth ? nameof(ClientCredentialsAuth.ClientSecret) : nameof(BasicAuth.Password);

    private static string Secret(Authentication authentication) => authentication switch
    {
        ClientCredentialsAuth oauth => oauth.ClientSecret,
        BasicAuth basic => basic.Password,
        _ => null
    };

    private static void SetSecret(Authentication authentication, string secret)
    {
        switch (authentication)
        {
            case ClientCredentialsAuth oauth:
                oauth.ClientSecret = secret;
                break;
            case BasicAuth basic:
                basic.Password = secret;
                break;
        }
    }
}
