namespace FendaVia.Influx.Events {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été automatiquement générée par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EventsResourcesUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EventsResourcesUI() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Events.EventsResourcesUI", typeof(EventsResourcesUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressource à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Auto-close duration (hours).
        /// </summary>
        internal static string AutoCloseDuration {
            get {
                return ResourceManager.GetString("AutoCloseDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Average.
        /// </summary>
        internal static string Average {
            get {
                return ResourceManager.GetString("Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Message body.
        /// </summary>
        internal static string Body {
            get {
                return ResourceManager.GetString("Body", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catchpit event settings.
        /// </summary>
        internal static string CatchpitEventGlobalSettings {
            get {
                return ResourceManager.GetString("CatchpitEventGlobalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catchpit inlet clogging.
        /// </summary>
        internal static string CatchpitInletClogging {
            get {
                return ResourceManager.GetString("CatchpitInletClogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catchpit thresholds.
        /// </summary>
        internal static string CatchpitThresholds {
            get {
                return ResourceManager.GetString("CatchpitThresholds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clogging thresholds.
        /// </summary>
        internal static string CloggingThresholds {
            get {
                return ResourceManager.GetString("CloggingThresholds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à End message.
        /// </summary>
        internal static string CloseMessage {
            get {
                return ResourceManager.GetString("CloseMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Condition.
        /// </summary>
        internal static string Condition {
            get {
                return ResourceManager.GetString("Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conditions.
        /// </summary>
        internal static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event datas generator.
        /// </summary>
        internal static string ConfigurableEventDataGenerator {
            get {
                return ResourceManager.GetString("ConfigurableEventDataGenerator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Count.
        /// </summary>
        internal static string Count {
            get {
                return ResourceManager.GetString("Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Critical.
        /// </summary>
        internal static string Critical {
            get {
                return ResourceManager.GetString("Critical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Critical clogging.
        /// </summary>
        internal static string CriticalClogging {
            get {
                return ResourceManager.GetString("CriticalClogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Default severity.
        /// </summary>
        internal static string DefaultSeverity {
            get {
                return ResourceManager.GetString("DefaultSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event enabled.
        /// </summary>
        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compute event for this station.
        /// </summary>
        internal static string EnableEventComputation {
            get {
                return ResourceManager.GetString("EnableEventComputation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Additional text for end message.
        /// </summary>
        internal static string EndAdditionalMessage {
            get {
                return ResourceManager.GetString("EndAdditionalMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event datas generator.
        /// </summary>
        internal static string EntityEventDataGenerator {
            get {
                return ResourceManager.GetString("EntityEventDataGenerator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close.
        /// </summary>
        internal static string EventActionStatusClosed {
            get {
                return ResourceManager.GetString("EventActionStatusClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirm.
        /// </summary>
        internal static string EventActionStatusConfirmed {
            get {
                return ResourceManager.GetString("EventActionStatusConfirmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à New.
        /// </summary>
        internal static string EventActionStatusNew {
            get {
                return ResourceManager.GetString("EventActionStatusNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Over.
        /// </summary>
        internal static string EventActionStatusOver {
            get {
                return ResourceManager.GetString("EventActionStatusOver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rejected.
        /// </summary>
        internal static string EventActionStatusRejected {
            get {
                return ResourceManager.GetString("EventActionStatusRejected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event Area workflow configuration.
        /// </summary>
        internal static string EventAreaWorkflowOptions {
            get {
                return ResourceManager.GetString("EventAreaWorkflowOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Area SubNodes for detection.
        /// </summary>
        internal static string EventAreaWorkflowOptionsElement {
            get {
                return ResourceManager.GetString("EventAreaWorkflowOptionsElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event category.
        /// </summary>
        internal static string EventCategory {
            get {
                return ResourceManager.GetString("EventCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event configuration.
        /// </summary>
        internal static string EventConfiguration {
            get {
                return ResourceManager.GetString("EventConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quantification method.
        /// </summary>
        internal static string EventConfigurationQuantificationMethod {
            get {
                return ResourceManager.GetString("EventConfigurationQuantificationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Severity.
        /// </summary>
        internal static string EventConfigurationSeverity {
            get {
                return ResourceManager.GetString("EventConfigurationSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Message body.
        /// </summary>
        internal static string EventDisseminationMessageBody {
            get {
                return ResourceManager.GetString("EventDisseminationMessageBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options event dissemination.
        /// </summary>
        internal static string EventDisseminationOptions {
            get {
                return ResourceManager.GetString("EventDisseminationOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quantification method.
        /// </summary>
        internal static string EventQuantificationMethod {
            get {
                return ResourceManager.GetString("EventQuantificationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Severity.
        /// </summary>
        internal static string EventSeverity {
            get {
                return ResourceManager.GetString("EventSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Closed.
        /// </summary>
        internal static string EventStatusClosed {
            get {
                return ResourceManager.GetString("EventStatusClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmed.
        /// </summary>
        internal static string EventStatusConfirmed {
            get {
                return ResourceManager.GetString("EventStatusConfirmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Deleted.
        /// </summary>
        internal static string EventStatusDeleted {
            get {
                return ResourceManager.GetString("EventStatusDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Detection in progress.
        /// </summary>
        internal static string EventStatusDetectionInProgress {
            get {
                return ResourceManager.GetString("EventStatusDetectionInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à New.
        /// </summary>
        internal static string EventStatusNew {
            get {
                return ResourceManager.GetString("EventStatusNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Over.
        /// </summary>
        internal static string EventStatusOver {
            get {
                return ResourceManager.GetString("EventStatusOver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rejected.
        /// </summary>
        internal static string EventStatusRejected {
            get {
                return ResourceManager.GetString("EventStatusRejected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event type.
        /// </summary>
        internal static string EventType {
            get {
                return ResourceManager.GetString("EventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Blockage.
        /// </summary>
        internal static string EventTypeBlockage {
            get {
                return ResourceManager.GetString("EventTypeBlockage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inlet.
        /// </summary>
        internal static string EventTypeCatchpitInlet {
            get {
                return ResourceManager.GetString("EventTypeCatchpitInlet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à enum.
        /// </summary>
        internal static string EventTypeEnum {
            get {
                return ResourceManager.GetString("EventTypeEnum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flow.
        /// </summary>
        internal static string EventTypeFlow {
            get {
                return ResourceManager.GetString("EventTypeFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Height.
        /// </summary>
        internal static string EventTypeHeight {
            get {
                return ResourceManager.GetString("EventTypeHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid data.
        /// </summary>
        internal static string EventTypeInvalidData {
            get {
                return ResourceManager.GetString("EventTypeInvalidData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Level.
        /// </summary>
        internal static string EventTypeLevel {
            get {
                return ResourceManager.GetString("EventTypeLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Missing data.
        /// </summary>
        internal static string EventTypeMissingData {
            get {
                return ResourceManager.GetString("EventTypeMissingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Overflow.
        /// </summary>
        internal static string EventTypeOverflow {
            get {
                return ResourceManager.GetString("EventTypeOverflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pump.
        /// </summary>
        internal static string EventTypePump {
            get {
                return ResourceManager.GetString("EventTypePump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pumping station.
        /// </summary>
        internal static string EventTypePumpingStation {
            get {
                return ResourceManager.GetString("EventTypePumpingStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Items.
        /// </summary>
        internal static string EventTypesItems {
            get {
                return ResourceManager.GetString("EventTypesItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spillover.
        /// </summary>
        internal static string EventTypeSpillover {
            get {
                return ResourceManager.GetString("EventTypeSpillover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Volume.
        /// </summary>
        internal static string EventTypeVolume {
            get {
                return ResourceManager.GetString("EventTypeVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Event Workflow settings.
        /// </summary>
        internal static string EventWorkflowSettings {
            get {
                return ResourceManager.GetString("EventWorkflowSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Information.
        /// </summary>
        internal static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Input timeSeries.
        /// </summary>
        internal static string InputTimeSeries {
            get {
                return ResourceManager.GetString("InputTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Integral.
        /// </summary>
        internal static string Integral {
            get {
                return ResourceManager.GetString("Integral", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Max.
        /// </summary>
        internal static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum.
        /// </summary>
        internal static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Min.
        /// </summary>
        internal static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Minimal detection duration (minutes).
        /// </summary>
        internal static string MinimalDetectionDuration {
            get {
                return ResourceManager.GetString("MinimalDetectionDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Minimum.
        /// </summary>
        internal static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnemonic already used.
        /// </summary>
        internal static string MnemonicAlreadyUsed {
            get {
                return ResourceManager.GetString("MnemonicAlreadyUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non standard.
        /// </summary>
        internal static string NonStandardEventType {
            get {
                return ResourceManager.GetString("NonStandardEventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Occurence.
        /// </summary>
        internal static string OccurenceQuantificationMethod {
            get {
                return ResourceManager.GetString("OccurenceQuantificationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Overriden event type.
        /// </summary>
        internal static string OverridenSettings {
            get {
                return ResourceManager.GetString("OverridenSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Process.
        /// </summary>
        internal static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quantification method.
        /// </summary>
        internal static string QuantificationMethod {
            get {
                return ResourceManager.GetString("QuantificationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quantity.
        /// </summary>
        internal static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recipients.
        /// </summary>
        internal static string Recipients {
            get {
                return ResourceManager.GetString("Recipients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Caution: this event type is associated to EM2S standard event types. Please note that mnemonic is required..
        /// </summary>
        internal static string RequiredMnemonic {
            get {
                return ResourceManager.GetString("RequiredMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Severities.
        /// </summary>
        internal static string Severities {
            get {
                return ResourceManager.GetString("Severities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Severity.
        /// </summary>
        internal static string Severity {
            get {
                return ResourceManager.GetString("Severity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à EM2S standard event type.
        /// </summary>
        internal static string StandardEventType {
            get {
                return ResourceManager.GetString("StandardEventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à EM2S standard event types.
        /// </summary>
        internal static string StandardEventTypes {
            get {
                return ResourceManager.GetString("StandardEventTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Standard event types configuration.
        /// </summary>
        internal static string StandardEventTypesConfiguration {
            get {
                return ResourceManager.GetString("StandardEventTypesConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Standard event types configuration item.
        /// </summary>
        internal static string StandardEventTypesConfigurationItem {
            get {
                return ResourceManager.GetString("StandardEventTypesConfigurationItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Additional text for start message.
        /// </summary>
        internal static string StartAdditionalMessage {
            get {
                return ResourceManager.GetString("StartAdditionalMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start message.
        /// </summary>
        internal static string StartMessage {
            get {
                return ResourceManager.GetString("StartMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Subject.
        /// </summary>
        internal static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sum.
        /// </summary>
        internal static string Sum {
            get {
                return ResourceManager.GetString("Sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à System reserved mnemonic.
        /// </summary>
        internal static string SystemReservedMnemonic {
            get {
                return ResourceManager.GetString("SystemReservedMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Threshold.
        /// </summary>
        internal static string Threshold {
            get {
                return ResourceManager.GetString("Threshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pumping station not available.
        /// </summary>
        internal static string UnavailablePumpingStation {
            get {
                return ResourceManager.GetString("UnavailablePumpingStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User can change message content.
        /// </summary>
        internal static string UserCanChangeMessageContent {
            get {
                return ResourceManager.GetString("UserCanChangeMessageContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User event type.
        /// </summary>
        internal static string UserEventConfiguration {
            get {
                return ResourceManager.GetString("UserEventConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Thresholds must be logical.
        /// </summary>
        internal static string UserEventConfigurationValidator {
            get {
                return ResourceManager.GetString("UserEventConfigurationValidator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Warning.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Warning clogging.
        /// </summary>
        internal static string WarningClogging {
            get {
                return ResourceManager.GetString("WarningClogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Weighted mean.
        /// </summary>
        internal static string WeightedMean {
            get {
                return ResourceManager.GetString("WeightedMean", resourceCulture);
            }
        }
    }
}
