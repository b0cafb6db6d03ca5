/*
 * Wraps one ValidationResultV1 as a list row, exposing its fields read-only and a command that
 * opens the detail screen using the result's Key.
 */
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Core.ViewModels
{

    public class ValidationResultViewModel : MvxViewModel
    {
        public ValidationResultViewModel(ValidationResultV1 model)
        {
            Model = model;
        }

        public ValidationResultV1 Model { get; private set; }
        public string Title => Model.Title;
        public string SubTitle => Model.SubTitle;
        public string Description => Model.Description;
        public string ImageUrl => Model.ImageUrl;
        public bool CanShowDetails => Model.ShowDetails;
        public ValidationResultStatusV1 Status => Model.Status;

        public System.Windows.Input.ICommand ResultClickedCommand
        {
            get
            {
                // Creates a new command on each get; it can execute only when the model's
                // ShowDetails is true.
                return new MvxCommand(
                    () => { ShowViewModel<ValidationResultDetailViewModel>(new {key = Model.Key}); },
                    () => CanShowDetails);
            }
        }
    }

}
