/*
 * Declares the Entity Framework Core mapping for a set of scaffolded entity types against SQL
 * Server. It covers key columns and their order, string lengths and Unicode choice, database
 * defaults, row-version concurrency tokens, named constraints and indexes, and foreign-key
 * relationships with their delete behavior. One static method receives a ModelBuilder and calls
 * Entity<T> once per type, and each lambda adds facets to that type's metadata. No state is kept
 * between calls, and the builder carries the result into the compiled model. The richer entities
 * come first with column rules and relationships, followed by link tables that get only a
 * composite key.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Data;

/// <summary>
/// Static holder with no fields; its only entry point is Configure.
/// </summary>
public static class ScaffoldedModelConfiguration
{
    /// <summary>
    /// Adds configuration to the given builder in place and returns nothing. Repeated
    /// Entity&lt;T&gt; calls for one type accumulate, and a later call to the same facet overrides
    /// an earlier one. It has to run before the model is finalized, because the metadata is
    /// read-only afterwards.
    /// </summary>
    public static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ActiveDirectoryGroup>(entity =>
        {
            // Keeps ActiveDirectoryGroupId as the primary key but has SQL Server build it as a
            // nonclustered index, so rows are not physically ordered by that id.
            entity.HasKey(e => e.ActiveDirectoryGroupId).IsClustered(false);

            // For strings on SQL Server, a maximum length of 256 maps to nvarchar(256). EF does
            // not check the length itself, so a longer value fails when the database rejects it on
            // save.
            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            // IsUnicode(false) maps the string to varchar, and with no length given it becomes
            // varchar(max). Characters outside the column's code page do not round-trip.
            entity.Property(e => e.Description).IsUnicode(false);

            entity.Property(e => e.Domain).HasMaxLength(256);

            // The database default makes the property store-generated on insert. A new row whose
            // IsActive still holds its CLR default is sent without that column, so the database
            // stores true.
            entity.Property(e => e.IsActive).HasDefaultValue(true);

            entity.Property(e => e.Name).HasMaxLength(256);

            // SQL Server fills the row version on every insert and update, and EF puts its
            // original value in the WHERE clause of UPDATE and DELETE. If another writer changed
            // the row first, no row matches and SaveChanges throws DbUpdateConcurrencyException
            // instead of overwriting.
            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();
        });

        modelBuilder.Entity<ActiveDirectoryGroupsInRole>(entity =>
        {
            // Composite key with RoleId first, so each role and group pair can exist once. Adding
            // the same pair again fails on the key.
            entity.HasKey(e => new { e.RoleId, e.ActiveDirectoryGroupId });

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();

            // ClientSetNull creates the constraint without cascade, and EF only tries to null
            // foreign keys on dependents it is tracking. Deleting a group or role that still has
            // link rows here therefore fails in the database, so remove those rows first.
            entity.HasOne(d => d.ActiveDirectoryGroup).WithMany(p => p.ActiveDirectoryGroupsInRoles)
                .HasForeignKey(d => d.ActiveDirectoryGroupId)
                .OnDelete(DeleteBehavior.ClientSetNull);

            entity.HasOne(d => d.Role).WithMany(p => p.ActiveDirectoryGroupsInRoles)
                .HasForeignKey(d => d.RoleId)
                .OnDelete(DeleteBehavior.ClientSetNull);
        });

        // With no HasKey call, Alarm's primary key comes from EF's naming convention.
        modelBuilder.Entity<Alarm>(entity =>
        {
            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            entity.Property(e => e.Name).HasMaxLength(256);

            entity.Property(e => e.SpecificOptions).IsUnicode(false);

            // Version is capped at 32 characters.
            entity.Property(e => e.Version).HasMaxLength(32);

            entity.Property(e => e.WebSite)
                .HasMaxLength(1024)
                .IsUnicode(false);

            // With no OnDelete, EF's convention applies: cascade if StylesheetId is required,
            // ClientSetNull if it is nullable. The explicit name replaces the generated
            // FK_Alarms_Stylesheets_StylesheetId in migrations and in database errors.
            entity.HasOne(d => d.Stylesheet).WithMany(p => p.Alarms)
                .HasForeignKey(d => d.StylesheetId)
                .HasConstraintName("FK_Alarms_Stylesheets");
        });

        modelBuilder.Entity<AlarmsInMessageView>(entity =>
        {
            // Each alarm can appear at most once per message view.
            entity.HasKey(e => new { e.AlarmId, e.MessageViewId });

            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            // HasDefaultValueSql("(NULL)") makes the column store-generated on insert, so a value
            // still at its CLR default is omitted and the database writes NULL. LastSent and the
            // other interval ids below behave the same way.
            entity.Property(e => e.ErrorTimeIntervalId).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.LastSent).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.OkTimeIntervalId).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.SourceErrorTimeIntervalId).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.SpecificOptions).IsUnicode(false);

            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();

            entity.Property(e => e.UnavailableTimeIntervalId).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.WarningTimeIntervalId).HasDefaultValueSql("(NULL)");

            // The Alarm and MessageView links use ClientSetNull, so deleting either principal
            // never cascades into this table. The interval and stylesheet links keep EF's default,
            // which depends on whether each foreign key is nullable.
            entity.HasOne(d => d.Alarm).WithMany(p => p.AlarmsInMessageViews)
                .HasForeignKey(d => d.AlarmId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_AlarmsInMessageViews_Alarms");

            // Five relationships point at TimeInterval. Because EF cannot pair several navigations
            // between the same two types by convention, each one names its own inverse collection.
            entity.HasOne(d => d.ErrorTimeInterval).WithMany(p => p.AlarmsInMessageViewErrorTimeIntervals)
                .HasForeignKey(d => d.ErrorTimeIntervalId)
                .HasConstraintName("FK_AlarmsInMessageViews_ErrorTimeIntervals");

            entity.HasOne(d => d.MessageView).WithMany(p => p.AlarmsInMessageViews)
                .HasForeignKey(d => d.MessageViewId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_AlarmsInMessageViews_MessageViews");

            entity.HasOne(d => d.OkTimeInterval).WithMany(p => p.AlarmsInMessageViewOkTimeIntervals)
                .HasForeignKey(d => d.OkTimeIntervalId)
                .HasConstraintName("FK_AlarmsInMessageViews_OkTimeIntervals");

            entity.HasOne(d => d.SourceErrorTimeInterval).WithMany(p => p.AlarmsInMessageViewSourceErrorTimeIntervals)
                .HasForeignKey(d => d.SourceErrorTimeIntervalId)
                .HasConstraintName("FK_AlarmsInMessageViews_SourceErrorTimeIntervals");

            entity.HasOne(d => d.SpecificStylesheet).WithMany(p => p.AlarmsInMessageViews)
                .HasForeignKey(d => d.SpecificStylesheetId)
                .HasConstraintName("FK_AlarmsInMessageViews_Stylesheets");

            entity.HasOne(d => d.UnavailableTimeInterval).WithMany(p => p.AlarmsInMessageViewUnavailableTimeIntervals)
                .HasForeignKey(d => d.UnavailableTimeIntervalId)
                .HasConstraintName("FK_AlarmsInMessageViews_UnavailableTimeIntervals");

            entity.HasOne(d => d.WarningTimeInterval).WithMany(p => p.AlarmsInMessageViewWarningTimeIntervals)
                .HasForeignKey(d => d.WarningTimeIntervalId)
                .HasConstraintName("FK_AlarmsInMessageViews_WarningTimeIntervals");
        });

        modelBuilder.Entity<IntegrationFlow>(entity =>
        {
            // This primary key is also nonclustered.
            entity.HasKey(e => e.IntegrationFlowId).IsClustered(false);

            // The explicit names replace EF's IX_ naming, so changing one shows up as an index
            // rename in a migration.
            entity.HasIndex(e => e.IntegrationId, "FK_Integrations_IntegrationFlows");

            entity.HasIndex(e => e.DestinationServiceId, "FK_Services_IntegrationFlows");

            entity.HasIndex(e => e.SourceServiceId, "FK_Services_IntegrationFlows2");

            // Audit names here allow 128 characters, compared with 256 on the other entities.
            entity.Property(e => e.ChangedBy).HasMaxLength(128);

            entity.Property(e => e.CreatedBy).HasMaxLength(128);

            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();

            // Service is the principal twice, once as destination and once as source. Each
            // relationship names its own collection on Service so the two stay apart.
            entity.HasOne(d => d.DestinationService).WithMany(p => p.IntegrationFlowDestinationServices).HasForeignKey(d => d.DestinationServiceId);

            entity.HasOne(d => d.Integration).WithMany(p => p.IntegrationFlows).HasForeignKey(d => d.IntegrationId);

            entity.HasOne(d => d.SourceService).WithMany(p => p.IntegrationFlowSourceServices).HasForeignKey(d => d.SourceServiceId);
        });

        modelBuilder.Entity<ServicesRelation>(entity =>
        {
            // WithinSystem is part of the key, so a sender and receiver pair can have one row per
            // distinct WithinSystem value, for example (5, 7, true) and (5, 7, false) if the
            // column is a bool.
            entity.HasKey(e => new { e.SendServiceId, e.ReceiveServiceId, e.WithinSystem });

            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();

            // Neither service delete cascades here, so relation rows must be removed before either
            // service is deleted.
            entity.HasOne(d => d.ReceiveService).WithMany(p => p.ServicesRelationReceiveServices)
                .HasForeignKey(d => d.ReceiveServiceId)
                .OnDelete(DeleteBehavior.ClientSetNull);

            entity.HasOne(d => d.SendService).WithMany(p => p.ServicesRelationSendServices)
                .HasForeignKey(d => d.SendServiceId)
                .OnDelete(DeleteBehavior.ClientSetNull);
        });

        modelBuilder.Entity<MessageView>(entity =>
        {
            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            entity.Property(e => e.Description).IsUnicode(false);

            // The database default is true, and ShowMonitoringHistory below defaults to false. As
            // with IsActive, a CLR-default value at insert is left out, so the database default
            // applies.
            entity.Property(e => e.GroupSortByDescending).HasDefaultValue(true);

            entity.Property(e => e.Name)
                .HasMaxLength(256)
                .IsUnicode(false);

            // RepairAllowed, ResendAllowed and the two View flags default to NULL in the database
            // when left at their CLR default on insert.
            entity.Property(e => e.RepairAllowed).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.ResendAllowed).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.ShowMonitoringHistory).HasDefaultValue(false);

            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();

            entity.Property(e => e.ViewMessageContextAllowed).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.ViewMessageRawAllowed).HasDefaultValueSql("(NULL)");

            entity.Property(e => e.WebSite)
                .HasMaxLength(1024)
                .IsUnicode(false);
        });

        modelBuilder.Entity<TimeInterval>(entity =>
        {
            // Names the key constraint PK_Times instead of the conventional PK_ followed by the
            // table name, so migrations use that name.
            entity.HasKey(e => e.TimeIntervalId).HasName("PK_Times");

            entity.Property(e => e.ChangedBy).HasMaxLength(256);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            entity.Property(e => e.Description).IsUnicode(false);

            // Old maps to the legacy SQL Server text type, which is non-Unicode and cannot be used
            // in equality comparisons or ORDER BY like varchar.
            entity.Property(e => e.Old).HasColumnType("text");
        });

        // From here on most link tables get only a composite key, and their columns and
        // relationships follow EF conventions. Each key allows a pair once, and its first column
        // leads the key's index, so lookups by that id can use the key.
        modelBuilder.Entity<ApplicationsInArticle>(entity =>
        {
            entity.HasKey(e => new { e.ArticleId, e.ApplicationId });
        });

        modelBuilder.Entity<ApplicationsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.MessageViewId, e.ApplicationId });
        });

        modelBuilder.Entity<ApplicationsInResourceDynamicValue>(entity =>
        {
            entity.HasKey(e => new { e.ApplicationId, e.ResourceDynamicValueId });
        });

        modelBuilder.Entity<ArticleTagsInArticle>(entity =>
        {
            entity.HasKey(e => new { e.ArticleTagId, e.ArticleId });
        });

        modelBuilder.Entity<CategoriesInArticle>(entity =>
        {
            entity.HasKey(e => new { e.ArticleId, e.CategoryId });
        });

        modelBuilder.Entity<CategoriesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.MessageViewId, e.CategoryId });
        });

        modelBuilder.Entity<CategoriesInResourceDynamicValue>(entity =>
        {
            entity.HasKey(e => new { e.CategoryId, e.ResourceDynamicValueId });
        });

        modelBuilder.Entity<ContractsInIntegration>(entity =>
        {
            entity.HasKey(e => new { e.IntegrationId, e.ContractId });
        });

        modelBuilder.Entity<CustomFieldsInArticle>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.ArticleId });
        });

        modelBuilder.Entity<CustomFieldsInContract>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.ContractId });
        });

        modelBuilder.Entity<CustomFieldsInEndPoint>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.EndPointId });
        });

        modelBuilder.Entity<CustomFieldsInIntegration>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.IntegrationId });
        });

        modelBuilder.Entity<CustomFieldsInMessageType>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.MessageTypeId });
        });

        modelBuilder.Entity<CustomFieldsInResource>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.ResourceId });
        });

        modelBuilder.Entity<CustomFieldsInService>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.ServiceId });
        });

        modelBuilder.Entity<CustomFieldsInSystem>(entity =>
        {
            entity.HasKey(e => new { e.CustomValueId, e.SystemId });
        });

        modelBuilder.Entity<CustomizedColumnsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.DisplayFieldId, e.MessageViewId });
        });

        modelBuilder.Entity<DisplayFieldsInDisplayFieldConfiguration>(entity =>
        {
            entity.HasKey(e => new { e.DisplayFieldId, e.DisplayFieldConfigurationId });
        });

        modelBuilder.Entity<DisplayFieldsInLogView>(entity =>
        {
            entity.HasKey(e => new { e.DisplayFieldId, e.LogViewId });
        });

        modelBuilder.Entity<EndPointsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.MessageViewId, e.EndPointId });
        });

        modelBuilder.Entity<EndPointsInTransportContract>(entity =>
        {
            entity.HasKey(e => new { e.EndPointId, e.TransportContractId });
        });

        modelBuilder.Entity<IntegrationsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.IntegrationId, e.MessageViewId });
        });

        modelBuilder.Entity<LogAgentSourcesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.LogAgentSourceId, e.MessageViewId });
        });

        modelBuilder.Entity<LogViewsGroupByDisplayField>(entity =>
        {
            entity.HasKey(e => new { e.LogViewId, e.DisplayFieldId });
        });

        modelBuilder.Entity<MessageTypesInLogDatabasesToReindex>(entity =>
        {
            entity.HasKey(e => new { e.MessageTypeId, e.LogDatabaseId });
        });

        modelBuilder.Entity<MessageTypesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.MessageTypeId, e.MessageViewId });
        });

        modelBuilder.Entity<MessageTypesInSearchFieldExpression>(entity =>
        {
            entity.HasKey(e => new { e.MessageTypeId, e.SearchFieldExpressionId });
        });

        modelBuilder.Entity<MessageTypesInTransportContract>(entity =>
        {
            entity.HasKey(e => new { e.MessageTypeId, e.TransportContractId });
        });

        modelBuilder.Entity<MessageViewsInUserNotification>(entity =>
        {
            entity.HasKey(e => new { e.MessageViewId, e.UserNotificationId });
        });

        modelBuilder.Entity<MetricsInLogPoint>(entity =>
        {
            entity.HasKey(e => new { e.LogPointId, e.MetricId });
        });

        modelBuilder.Entity<ResourcesExcludedFromMessageView>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.MessageViewId });
        });

        modelBuilder.Entity<ResourcesInArticle>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.ArticleId });
        });

        // This link uses a single surrogate key instead of a composite key, so the key itself does
        // not prevent duplicate entity and article pairs.
        modelBuilder.Entity<RepositoryEntitiesInArticle>(entity =>
        {
            entity.HasKey(e => e.RepositoryEntityInArticleId);

            entity.Property(e => e.CreatedBy).HasMaxLength(256);

            // Uses the same row-version concurrency check as the audited entities above.
            entity.Property(e => e.Timestamp)
                .IsRowVersion()
                .IsConcurrencyToken();
        });

        modelBuilder.Entity<ResourcesInContract>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.ContractId });
        });

        modelBuilder.Entity<ResourcesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.MessageViewId });
        });

        modelBuilder.Entity<ResourcesInResourceDynamicValue>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.ResourceDynamicValueId });
        });

        modelBuilder.Entity<ResourcesInService>(entity =>
        {
            entity.HasKey(e => new { e.ResourceId, e.ServiceId });
        });

        modelBuilder.Entity<RolesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.RoleId, e.MessageViewId });
        });

        // This type is also the join entity of the Service to Integration many-to-many below. The
        // composite key set here stays in force when UsingEntity configures it again.
        modelBuilder.Entity<ServicesInIntegration>(entity =>
        {
            entity.HasKey(e => new { e.IntegrationId, e.ServiceId });
        });

        modelBuilder.Entity<MetadataValuesOnIntegration>(entity =>
        {
            entity.HasKey(e => new { e.IntegrationId, e.MetadataId });
        });

        // Keyed on the same two columns as EndPointsInTransportContract, but configured as a
        // separate entity type.
        modelBuilder.Entity<EndPointsOnTransport>(entity =>
        {
            entity.HasKey(e => new { e.EndPointId, e.TransportContractId });
        });

        modelBuilder.Entity<MessageTypesOnTransport>(entity =>
        {
            entity.HasKey(e => new { e.MessageTypeId, e.TransportContractId });
        });

        // Key order is ServiceId then MessageId, so a service's messages are found through the
        // key's leading column.
        modelBuilder.Entity<SystemServiceMessage>(entity =>
        {
            entity.HasKey(e => new { e.ServiceId, e.MessageId });
        });

        // The integrations of a service are those ServicesInIntegrations links it to.
        modelBuilder.Entity<Service>().HasMany(e => e.Integrations).WithMany()
            .UsingEntity<ServicesInIntegration>(
                r => r.HasOne<Integration>().WithMany(e => e.ServicesInIntegrations).HasForeignKey(e => e.IntegrationId),
                l => l.HasOne(e => e.Service).WithMany().HasForeignKey(e => e.ServiceId));

        modelBuilder.Entity<SourcesInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.SourceId, e.MessageViewId });
        });

        modelBuilder.Entity<StyleSheetsInMessageType>(entity =>
        {
            entity.HasKey(e => new { e.StylesheetId, e.MessageTypeId });
        });

        modelBuilder.Entity<SystemsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.SystemId, e.MessageViewId });
        });

        modelBuilder.Entity<TagsInMessageView>(entity =>
        {
            entity.HasKey(e => new { e.TagId, e.MessageViewId });
        });

        // The key starts with TimeIntervalId, so finding the configs that contain an interval uses
        // the key's index, while no index for the reverse lookup is declared here.
        modelBuilder.Entity<TimeIntervalsInTimeIntervalConfig>(entity =>
        {
            entity.HasKey(e => new { e.TimeIntervalId, e.TimeIntervalConfigId });
        });

        modelBuilder.Entity<UserNotificationsInRole>(entity =>
        {
            entity.HasKey(e => new { e.RoleId, e.UserNotificationId });
        });

        // One row per role and user pair; a duplicate assignment fails on the key.
        modelBuilder.Entity<UsersInRole>(entity =>
        {
            entity.HasKey(e => new { e.RoleId, e.UserId });
        });
    }
}
