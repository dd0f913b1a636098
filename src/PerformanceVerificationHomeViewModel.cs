/*
 * Lets the user enter two target values as text, checks them against fixed ranges and navigates to
 * the performance verification run view with them. Each text setter parses its value, falls back
 * to 0.0 on empty or unparsable input, and then asks StartToRunCommand to re-check AreValuesValid,
 * which gates the command. PvTargetRule is a separate WPF validation rule that range-checks a text
 * entry against its own Min and Max.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System;
    using System.Windows.Controls;

    using Core.ViewObjects;

    using Prism.Commands;
    using Prism.Mvvm;
    using Prism.Regions;
    using Pegasus.Client.Core.Infrastructure;

    public class PerformanceVerificationHomeViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Inclusive accepted range for the 260 target; Value2Low and Value2High bound the 302
        /// target.
        /// </summary>
        public const double Value1Low = 1.689;
        public const double Value1High = 2.285;

        public const double Value2Low = 0.822;
        public const double Value2High = 1.112;

        /// <summary>
        /// The defaults lie outside both ranges, so the run command stays disabled until valid
        /// numbers are entered.
        /// </summary>
        private const double DefaultTarget260 = 0.0;
        private const double DefaultTarget302 = 0.0;

        private double _target260;
        private double _target302;

        private string _target260Str;
        private string _target302Str;

        public PerformanceVerificationHomeViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;

            _target260 = DefaultTarget260;
            _target302 = DefaultTarget302;

            _target260Str = string.Empty;
            _target302Str = string.Empty;
            
            StartToRunCommand = new DelegateCommand(StartToRun, AreValuesValid);
        }

        public string Target260Str
        {
            get => _target260Str;
            set
            {
                _target260Str = value;
                if (!string.IsNullOrEmpty(_target260Str))
                {
                    try
                    {
                        _target260 = Convert.ToDouble(_target260Str);
                    }
                    catch
                    {
                        _target260 = DefaultTarget260;
                    }
                }
                else
                {
                    _target260 = DefaultTarget260;
                }
                // The numeric field is updated before CanExecute is raised again, so the command
                // sees the new value.
                RaisePropertyChanged(nameof(Target260Str));
                StartToRunCommand.RaiseCanExecuteChanged();
            }
        }

        public string Target302Str
        {
            get => _target302Str;
            set
            {
                _target302Str = value;
                if (!string.IsNullOrEmpty(_target302Str))
                {
                    try
                    {
                        _target302 = Convert.ToDouble(_target302Str);
                    }
                    catch
                    {
                        _target302 = DefaultTarget302;
                    }
                }
                else
                {
                    _target302 = DefaultTarget302;
                }
                RaisePropertyChanged(nameof(Target302Str));
                StartToRunCommand.RaiseCanExecuteChanged();
            }
        }

        public bool AreValuesValid()
        {
            // Both targets must be inside their ranges, ends included. For example, 2.0 and 1.0
            // pass, while 2.3 fails because it exceeds 2.285.
            if ((_target260 >= Value1Low && _target260 <= Value1High)
                && (_target302 >= Value2Low && _target302 <= Value2High))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public DelegateCommand StartToRunCommand { get; }
        private void StartToRun()
        {
            // The parsed values travel to the run view as one PerformanceTargets under
            // Constants.TargetAbsValues.
            var navigationParams = new NavigationParameters
            {
                {Constants.TargetAbsValues, new PerformanceTargets(_target260, _target302)}
            };

            _regionManager.RequestNavigate(Constants.ContentRegion, nameof(PerformanceVerificationRunView), navigationParams);
        }
        
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning false makes Prism create a fresh view instead of reusing this one on
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }

    public class PvTargetRule : ValidationRule
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public PvTargetRule() { }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double targetValue = 0.0;
            try
            {
                // An empty string is not parsed and is range-checked as 0.0. Parse errors become
                // an invalid result that carries the exception message.
                if (((string)value).Length > 0)
                    targetValue = Double.Parse((String)value);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            // Min and Max are inclusive bounds set on the rule instance.
            if ((targetValue < Min) || (targetValue > Max))
            {
                return new ValidationResult(false, $"Please enter an age in the range: {Min}-{Max}.");
            }
            return ValidationResult.ValidResult;
        }
    }

}
