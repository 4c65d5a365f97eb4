/*
 * Keeps the user forcing rules on scalar time series and attaches each rule as a validator on its
 * series. All rules are persisted to ForcingRules.config in the data directory, and clients are
 * notified of the active rule count after each save. Initialize reloads saved rules at startup,
 * while GetRules, AddOrUpdateScalarUserInvalidation and RemoveScalarUserInvalidation work under
 * one lock on the rule list. Adding a rule replaces any rule already on that series and caps its
 * duration; for replace-value rules it also writes a user sample and triggers a compute.
 * ChangeDataSamplesValidity instead rewrites the validity flag of stored samples and dispatches
 * recomputation for the range.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.TimeSeries;
    using Lordetro.Em2s.Application.Authorization;
    using Lordetro.Em2s.Application.TimeSeries;

    /// <summary>
    /// Default implementation of <see cref="IUserDataValidationManager"/>.
    /// </summary>
    public sealed class UserDataValidationManager : IUserDataValidationManager
    {
        private const string ForcingRulesFileName = "ForcingRules.config";
        private readonly INotificationManager notificationManager;
        private readonly IExecutionEntityStore entityStore;
        private readonly IComputeDispatcherFactory dispatcherFactory;
        private readonly IAuthorizationChecker authorizationChecker;
        private readonly ITimeService timeService;
        private readonly ILogger<UserDataValidationManager> logger;
        /// <summary>
        /// Lock object taken by the public rule methods around every read or change of userRules.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Upper bound applied to a new rule's duration. Longer requests are shortened to 100 days,
        /// not rejected.
        /// </summary>
        private TimeSpan maxInvalidationDuration = TimeSpan.FromDays(100);

        /// <summary>
        /// In-memory rule list; SaveRules writes this whole list to the rules file.
        /// </summary>
        private readonly List<UserDataValidationRule> userRules = new List<UserDataValidationRule>();

        public UserDataValidationManager(INotificationManager notificationManager, IExecutionEntityStore entityStore, IComputeDispatcherFactory dispatcherFactory, IAuthorizationChecker authorizationChecker, ITimeService timeService)
        {
            this.notificationManager = notificationManager;
            this.entityStore = entityStore;
            this.dispatcherFactory = dispatcherFactory;
            this.authorizationChecker = authorizationChecker;
            this.timeService = timeService;
            this.logger = this.entityStore.GetService<ILoggerFactory>().CreateLogger<UserDataValidationManager>();
        }

        public void Initialize()
        {
            // Rules whose series is not found in the store are skipped and not added to userRules,
            // so the save at the end rewrites the file without them.
            string rulesFilePath = Path.Combine(InfluxEnvironment.DataDirectory, ForcingRulesFileName);

            if (File.Exists(rulesFilePath))
            {
                IEnumerable<UserDataValidationRule> rules = UserDataValidationRuleSerializer.Deserialize(File.ReadAllText(rulesFilePath));

                // Copy of loop elements in case we remove some
                foreach (UserDataValidationRule rule in rules.ToList())
                {
                    ScalarTimeSeries timeSeries = this.entityStore.TryGetEntity<ScalarTimeSeries>(rule.TimeSeriesId);
                    if (timeSeries == null)
                    {
                        continue; // Source might be not reloaded
                    }

                    // The validator spans the rule's StartTime to EndTime and keeps the rule
                    // itself, so each sample check can read the rule's IsActive and Action.
                    var validator = new UserDataValidator<double>(rule.StartTime, rule.EndTime, rule, rule.ReplaceValue);
                    timeSeries.UserValidatorManager.Add(validator);
                    this.userRules.Add(rule);
                }

                // Rewriting the file here drops any skipped rules and sends the active rule count
                // notification.
                this.SaveRules();
            }
        }

        public ClientUserDataValidationRule[] GetRules()
        {
            lock (this.sync)
            {
                // Returns only the rules whose series the current user is granted the
                // DataValidation permission on. Each is converted to its client form using the
                // series entity.
                return (from r in this.userRules
                        where this.IsAuthorizedRule(r)
                        select UserDataValidationHelper.ToClientUserDataValidationRule(r, this.entityStore.GetEntity<TimeSeriesBase>(r.TimeSeriesId))).ToArray();
            }
        }
        public void AddOrUpdateScalarUserInvalidation(ClientUserDataValidationRule rule)
        {
            lock (this.sync)
            {
                Guid timeSeriesId = rule.TimeSeriesId;
                ScalarTimeSeries timeSeries = this.entityStore.GetEntity<ScalarTimeSeries>(timeSeriesId);

                // One rule per series: any earlier rule and validators on this series are cleared
                // first, which is what makes this call an update as well as an add.
                this.RemoveScalarUserInvalidation(timeSeriesId);

                // Only a series with a Source can take a rule; a series without one makes this
                // call throw.
                if (timeSeries.Source == null)
                {
                    throw new InvalidOperationException(ExecutionResources.ValidationCannotBeAppliedOnComputedSeries);
                }

                UserDataValidationRule userRule = UserDataValidationHelper.ToUserDataValidationRule(rule, timeSeries);

                // Example: a 150-day request is stored as 100 days, so EndTime becomes StartTime
                // plus 100 days.
                if (userRule.Duration > this.maxInvalidationDuration)
                {
                    userRule.Duration = this.maxInvalidationDuration;
                }

                // Creation time is taken in whole seconds, which the CreationTime setter's
                // no-millisecond check requires.
                userRule.CreationTime = DateTimeHelper.UtcNowInSeconds;

                this.logger.LogInformation(StringHelper.FormatCurrentCulture(ExecutionResources.AddUserForcingRule, rule.TimeSeriesName, rule.Action, rule.Duration));

                var validator = new UserDataValidator<double>(userRule.StartTime, userRule.EndTime, userRule, userRule.ReplaceValue);

                timeSeries.UserValidatorManager.Add(validator);
                this.userRules.Add(userRule);

                // The sample write and compute happen before the rules file is written and the
                // notification is sent.
                this.SaveAndComputeValues(userRule, timeSeries);

                this.SaveRules();
            }
        }

        /// <summary>
        /// Only replace-value rules do anything here. One user sample carrying the replace value is
        /// saved at StartTime. If StartTime is not in the future, a compute for that single instant
        /// is appended to a dispatcher that is disposed at the end of the using block.
        /// </summary>
        private void SaveAndComputeValues(UserDataValidationRule rule, ScalarTimeSeries timeSeries)
        {
            if (rule.Action != UserDataValidationRuleType.ForceValidWithReplaceValue)
            {
                return;
            }

            var dataSamples = new List<DataSample<double>>
                                  {
                                      InfluxDataSampleHelper.CreateUser(rule.StartTime, rule.ReplaceValue)
                                  };
            timeSeries.SaveDataSamples(dataSamples);

            // We need to compute value at least once at StartTime otherwise is will never be computed
            // because of dirtiness signaling
            if (rule.StartTime > this.timeService.GetCurrentUtcTime())
            {
                return;
            }

            // The dispatcher is asked for the single instant StartTime to StartTime, the point
            // where the replace sample was written.
            using (var disp = this.dispatcherFactory.Create("UserDataValidationManager"))
            {
                disp.AppendObservedCompute(rule.StartTime, rule.StartTime, timeSeries);
            }
        }

        /// <summary>
        /// Removes rules for several series under one lock and saves the file once at the end, not
        /// once per series.
        /// </summary>
        public void RemoveScalarUserInvalidation(Guid[] timeSeriesIds)
        {
            lock (this.sync)
            {
                foreach (Guid timeSeriesId in timeSeriesIds)
                {
                    this.RemoveScalarUserInvalidation(timeSeriesId);
                }

                this.SaveRules();
            }
        }

        /// <summary>
        /// Both times must have no millisecond part. For each series, every sample in the range is
        /// copied with IsValid set and its update time set to now. The copies go to the series'
        /// Source with UtcMaxValueInSeconds, or to the series itself when it has no source. One
        /// shared dispatcher then gets a compute for the range per series. The rule list and lock
        /// are not touched.
        /// </summary>
        public void ChangeDataSamplesValidity(Guid[] timeSeriesIds, DateTime startTime, DateTime endTime, bool isValid)
        {
            ValidationHelper.HasNoMillisecond(startTime);
            ValidationHelper.HasNoMillisecond(endTime);

            using (var disp = this.dispatcherFactory.Create("UserDataValidationManager"))
            {
                foreach (Guid timeSeriesId in timeSeriesIds)
                {
                    ScalarTimeSeries timeSeries = this.entityStore.GetEntity<ScalarTimeSeries>(timeSeriesId);

                    this.logger.LogInformation(StringHelper.FormatCurrentCulture(ExecutionResources.ChangeDataValidity, timeSeries.Name, startTime, endTime, isValid));

                    // Compute data samples with changed IsValid status
                    List<DataSample<double>> dataSamples = (from d in timeSeries.GetDataSamples(startTime, endTime, false)
                                                            select new DataSampleBuilder<double>(d) { IsValid = isValid }.WithUpdatedTime(DateTime.UtcNow).Build()).ToList();

                    // Source contains the recorded data, put the data inside it
                    if (timeSeries.Source != null)
                    {
                        timeSeries.Source.SaveDataSamples(dataSamples, DateTimeHelper.UtcMaxValueInSeconds);
                    }
                    else
                    {
                        // there is no source (total or multiplexed)
                        // do here what real sources do.
                        timeSeries.SaveDataSamples(dataSamples);
                    }

                    // Append into compute dispatcher
                    disp.AppendObservedCompute(startTime, endTime, timeSeries);
                }
            }
        }

        private bool IsAuthorizedRule(UserDataValidationRule rule)
        {
            // Blocks synchronously on the async permission check, because it is called inside a
            // LINQ filter while the lock is held.
            return this.authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.DataValidation, new SecurableHierarchyNode(rule.TimeSeriesId)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Cancels, and logs, each user validator on the series that is not already canceled, then
        /// drops every rule for that series from the list. Nothing is saved here; callers call
        /// SaveRules.
        /// </summary>
        private void RemoveScalarUserInvalidation(Guid timeSeriesId)
        {
            ScalarTimeSeries timeSeries = this.entityStore.GetEntity<ScalarTimeSeries>(timeSeriesId);

            foreach (UserDataValidator<double> validator in timeSeries.UserValidatorManager.Validators.OfType<UserDataValidator<double>>())
            {
                this.logger.LogInformation(StringHelper.FormatCurrentCulture(ExecutionResources.RemoveForcingRule, validator.Rule.TimeSeriesName));

                if (validator.State != UserValidatorState.Canceled)
                {
                    timeSeries.UserValidatorManager.Cancel(validator);
                }
            }

            // ToList takes a copy, so rules can be removed from userRules while looping.
            foreach (UserDataValidationRule rule in this.userRules.Where(r => r.TimeSeriesId == timeSeriesId).ToList())
            {
                this.userRules.Remove(rule);
            }
        }

        private void SaveRules()
        {
            string rulesFilePath = Path.Combine(InfluxEnvironment.DataDirectory, ForcingRulesFileName);

            // The whole list overwrites the file. The notification counts the rules that are
            // active at this moment.
            File.WriteAllText(rulesFilePath, UserDataValidationRuleSerializer.Serialize(this.userRules));

            this.notificationManager.Notify("System", new UserDataValidationNotification { ActiveRulesCount = this.userRules.Count(r => r.IsActive) });
        }
    }
}
