using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Lordetro.Em2s.Application.Entities;
using Lordetro.Em2s.Application.Web.API.Workspace;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Analytic;
using FendaVia.Influx.SpecializedRepositories;
using AnalyticView = FendaVia.Influx.Analytic.AnalyticView;

namespace FendaVia.Influx
{
  /// <summary>
  /// Reconciles version content informations on analytic views with Versioned String data
  /// </summary>
  public sealed class AnalyticViewAutoConfigurator : IConfigurationVersionAutoConfigurator
  {
    /// <summary>
    /// (const) Analytic View <see cref="VersionedStringItem"/> repository name
    /// </summary>
    private const String AnalyticViewRepositoryName = "AnalyticView";

    /// <summary>
    /// (class) <see cref="TraceSource"/>
    /// </summary>
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Update <see cref="IAutoConfigurationVersionContext"/> <see cref="VersionedStringItem"/> with analytic views
    /// </summary>
    /// <param name="context"><see cref="IAutoConfigurationVersionContext"/></param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
      // Any failure, including a missing service, ends up as a warning here, so this migration
      // never makes the auto-configuration run throw.
      try
      {
        ValidationHelper.IsNotNull(context);

        // Services come from a new scope, so scoped services such as IAnalyticViewService are
        // disposed when the migration ends.
        using (var scope = context.GetService<System.IServiceProvider>().CreateScope())
        {
          var analyticViewService = scope.ServiceProvider.GetService<IAnalyticViewService>();

          // Every migrated view is attached to the first root organizational entity found, the one
          // with no parent.
          var organizationalEntity = context.Entities.OfType<OrganizationalEntity>().
            FirstOrDefault(e => e.Parent == null);

          if (organizationalEntity == null)
          {
            TraceSource.TraceWarning("Analytic view migration was not performed : there is no organizational entity in the store.");
            return;
          }

          // Only items of the current configuration version are migrated, so without a current
          // version there is nothing to read.
          var currentVersionId = context.TryGetService<IConfigurationVersionManager>().GetCurrent()?.Id;
          if (!currentVersionId.HasValue)
          {
            TraceSource.TraceWarning("Analytic view migration was not performed : there is no current version.");
            return;
          }

          var repository = new VersionedStringRepository();

          var items = repository.Get(new VersionedStringCriteria(currentVersionId.Value, AnalyticViewRepositoryName));
          // A conversion or save failure on one view logs a warning and skips it; the remaining
          // views are still processed.
          foreach (var item in items)
          {
            // This call sits outside the per-item try, so malformed JSON here goes to the outer
            // catch and stops the loop for all remaining items.
            var oldAnalyticView = CreateFromVersionedStringItem(item);
            var analyticView = ConvertAnalyticView(oldAnalyticView, organizationalEntity.Id);
            if (analyticView == null)
            {
              TraceSource.TraceWarning($"Analytic view '{oldAnalyticView.Name} #{oldAnalyticView.Id}' will not be migrated.");
              continue;
            }

            try
            {
              // The item is deleted only after the save succeeds, so a failed save leaves it in
              // the store for a later run. Configure is synchronous, hence the blocking wait.
              analyticViewService.SaveAsync(analyticView).GetAwaiter().GetResult();
              repository.Delete(currentVersionId.Value, item);
            }
            catch (Exception ex)
            {
              TraceSource.TraceWarning($"Analytic view '{oldAnalyticView.Name} #{oldAnalyticView.Id}' will not be migrated : {ex.Message}");
            }
          }
        }
      }
      catch (Exception ex)
      {
        TraceSource.TraceWarning("Something goes wrong during Analytic view migration : " + ex.Message);
      }
    }

    /// <summary>
    /// Convert the old <see cref="AnalyticView"/> <see cref="Lordetro.Em2s.Application.Web.API.Workspace.AnalyticView"/>
    /// </summary>
    /// <param name="oldAnalyticView">La vue analytique</param>
    /// <param name="organizationalEntityId">L'id de l'entité orginisationnelle parente de l'analytic view</param>
    /// <returns><see cref="Lordetro.Em2s.Application.Web.API.Workspace.AnalyticView"/></returns>
    internal Lordetro.Em2s.Application.Web.API.Workspace.AnalyticView ConvertAnalyticView(AnalyticView oldAnalyticView, Guid organizationalEntityId)
    {
      // Any parse failure, such as a missing chartConfiguration or an unknown period type, returns
      // null, which the caller treats as "not migrated".
      try
      {
        var chartConfiguration = JsonDocument.Parse(oldAnalyticView.Content).RootElement.GetProperty("chartConfiguration");
        return new Lordetro.Em2s.Application.Web.API.Workspace.AnalyticView()
        {
          Id = oldAnalyticView.Id,
          Name = oldAnalyticView.Name,
          Description = oldAnalyticView.Description,
          ChartConfiguration = chartConfiguration,
          Owner = string.Empty,
          IsPublic = true,
          HierarchyNodeId = organizationalEntityId,
          LayoutTypeView = Layout.SingleView,
          Period = ConvertAnalyticViewPeriod(oldAnalyticView.Content, oldAnalyticView.Name),
        };
      }
      catch (Exception exception)
      {
        TraceSource.TraceWarning(exception.Message);
        return null;
      }
    }

    /// <summary>
    /// Convert the period section of the json <see cref="AnalyticView"/> to the <see cref="AnalyticViewPeriod"/>.
    /// </summary>
    /// <param name="viewContent">Contenu json de l'ancienne AnalyticView</param>
    /// <param name="viewName">Name of the view.</param>
    /// <returns> A concrete <see cref="AnalyticViewPeriod"/> value.</returns>
    internal AnalyticViewPeriod ConvertAnalyticViewPeriod(string viewContent, string viewName)
    {
      // A missing or empty period section returns null (no period). A present section must have
      // type RelativePeriod or DateTimePeriod; anything else throws.
      var jsonObject = JObject.Parse(viewContent);
      var periodSection = jsonObject.SelectToken("$.period");

      if (periodSection != null && periodSection.Any())
      {
        var periodTypeValue = periodSection["type"]?.Value<string>();

        if (string.IsNullOrEmpty(periodTypeValue))
        {
          throw new InvalidOperationException($"Something goes wrong while parsing analytic view #{viewName} period type.");
        }

        if (periodTypeValue == "RelativePeriod")
        {
          return ParseRelativePeriod(viewName, periodSection);
        }

        if (periodTypeValue == "DateTimePeriod")
        {
          return ParseStaticPeriod(viewName, periodSection);
        }

        throw new InvalidOperationException($"Something goes wrong while parsing analytic view #{viewName} period type.");
      }

      return null;
    }

    /// <summary>
    /// Create AnalyticView from <see cref="VersionedStringItem"/>
    /// </summary>
    /// <param name="item"><see cref="VersionedStringItem"/> value</param>
    /// <returns><see cref="AnalyticView"/></returns>
    internal AnalyticView CreateFromVersionedStringItem(VersionedStringItem item)
    {
      // The content is rewritten before conversion so the chartConfiguration carried into the new
      // view already has showInDesigner on its series.
      var analyticView = AnalyticView.CreateFromVersionedStringItem(item);
      analyticView.Content = GetUpdatedJsonViewContent(analyticView.Content);
      return analyticView;
    }

    /// <summary>
    /// Parse a <see cref="AnalyticViewStaticPeriod"/>.
    /// </summary>
    /// <param name="viewName"> The analytic view name.</param>
    /// <param name="periodSection"> Json token contenant la section <see cref="AnalyticViewStaticPeriod"/> </param>
    /// <returns>A concrete <see cref="AnalyticViewStaticPeriod"/> value.</returns>
    /// <exception cref="InvalidOperationException">
    /// Exception raised when dateTimePeriodStart / dateTimePeriodEnd is invalid.
    /// </exception>
    private static AnalyticViewPeriod ParseStaticPeriod(string viewName, JToken periodSection)
    {
      // A missing key gives null and throws below; a value that cannot convert to DateTime throws
      // during Value<DateTime>.
      var startTimeValue = periodSection["dateTimePeriodStart"]?.Value<DateTime>();
      var endTimeValue = periodSection["dateTimePeriodEnd"]?.Value<DateTime>();

      if (!startTimeValue.HasValue)
      {
        throw new InvalidOperationException(
          $"Something goes wrong while parsing analytic view #{viewName} static period start value.");
      }

      if (!endTimeValue.HasValue)
      {
        throw new InvalidOperationException(
          $"Something goes wrong while parsing analytic view #{viewName} static period end value.");
      }

      // The DateTimeOffset offset follows DateTime.Kind: Utc gives a zero offset; Local and
      // Unspecified take the local machine's offset.
      return new AnalyticViewStaticPeriod
      {
        Start = new DateTimeOffset(startTimeValue.Value),
        End = new DateTimeOffset(endTimeValue.Value)
      };
    }

    /// <summary>
    /// Parse the analytic view relative period.
    /// </summary>
    /// <param name="viewName">L'ancien nom de l'analytic view</param>
    /// <param name="periodSection"> Json token contenant la section <see cref="AnalyticViewRelativePeriod"/> </param>
    /// <returns> <see cref="AnalyticViewRelativePeriod"/>.</returns>
    private static AnalyticViewPeriod ParseRelativePeriod(string viewName, JToken periodSection)
    {
      // The relative period string is copied as is; only null or empty is rejected.
      string relativePeriodValue = periodSection["relativePeriod"]?.Value<string>();

      if (string.IsNullOrEmpty(relativePeriodValue))
      {
        throw new InvalidOperationException(
          $"Something goes wrong while parsing analytic view #{viewName} relative period value.");
      }

      return new AnalyticViewRelativePeriod
      {
        RelativePeriod = relativePeriodValue
      };
    }

    /// <summary>
    /// Retourne le contenu d'un <see cref="AnalyticView"/> mis à jour (avec la nouvelle propriété showInDesigner)
    /// </summary>
    /// <param name="viewContent">Le contenu de la vue analytique</param>
    /// <returns>Le contenu de la vue analytique mis à jour</returns>
    private string GetUpdatedJsonViewContent(string viewContent)
    {
      var analyticViewToken = JObject.Parse(viewContent);

      // "..series" searches at any depth under each group. Every series entry is cast to JObject,
      // so an entry that is not an object throws.
      analyticViewToken
        .SelectTokens($"$.chartConfiguration.groups..series")
        .SelectMany(x => x)
        .ForEach(
          x => JsonHelper.SetFieldIfNotDefined((JObject)x, "showInDesigner", true));

      return analyticViewToken.ToString();
    }
  }
}
