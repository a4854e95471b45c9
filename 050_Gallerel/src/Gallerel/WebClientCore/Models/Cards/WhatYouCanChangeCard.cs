/*
 * Card with a single display label that defaults to "Article", like ArticleHistoryCard's
 * DisplayName.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

public class WhatYouCanChangeCard : BaseCard
{
    /// <summary>
    /// Schema is used to present artifacts in a intuitive way.
    /// </summary>
    public string DisplayName { get; set; } = "Article"; // Kind
}
