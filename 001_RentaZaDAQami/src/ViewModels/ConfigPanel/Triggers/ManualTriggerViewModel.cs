/*
 * Presents a manual trigger with sort value 0, its trigger type and a localized name; it adds no
 * settings beyond the base view model.
 */
using System;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Triggers
{
    public class ManualTriggerViewModel : TriggerViewModel
    {
        public ManualTriggerViewModel(Hal.Triggers.ManualTrigger trigger)
            : base(trigger)
        {
        }

        public override int SortingValue
        {
            get { return 0; }
        }

        public override Type TriggerType
        {
            get { return typeof(Hal.Triggers.ManualTrigger); }
        }

        public override string Name
        {
            get { return LocalizedTriggers.Manual; }
        }
    }
}
