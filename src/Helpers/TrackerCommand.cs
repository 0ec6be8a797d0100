/*
 * An ICommand that records an action through the tracker service, tagged with its ActionNames id
 * and the page model it came from, before it runs the wrapped delegate. The constructors take
 * either a parameterless Action or an Action<object>, with an optional predicate for CanExecute.
 */
using System;
using System.Windows.Input;
using BralaVik.PageModels;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Helpers
{
    public class TrackerCommand : ICommand
    {
        public ActionNames ActionId { get; protected set; }
        BasePageModel _pageCalledFrom;
        private readonly Action<object> _execute;
        private readonly Action _executePlain;
        private readonly Func<object, bool> _canExecute;
        public event EventHandler CanExecuteChanged;
        public TrackerCommand(Action execute, ActionNames actionId, BasePageModel pageCalledFrom)
        {
            _executePlain = execute ?? throw new ArgumentNullException(nameof(execute));
            _pageCalledFrom = pageCalledFrom;
            ActionId = actionId;
        }
        public TrackerCommand(Action<object> execute, ActionNames actionId, BasePageModel pageCalledFrom)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _pageCalledFrom = pageCalledFrom;
            ActionId = actionId;
        }
        public TrackerCommand(Action<object> execute, ActionNames actionId, BasePageModel pageCalledFrom, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _pageCalledFrom = pageCalledFrom;
            ActionId = actionId;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Tracking runs first, so the action is recorded even if the delegate then throws;
            // Execute does not check CanExecute itself.
            Services.DALTAVOTracker.Action(this.ActionId, _pageCalledFrom);
            // Only one delegate is set per instance: the first constructor leaves _execute null,
            // so the parameterless action runs and the parameter is ignored.
            if (_execute != null)
            {
                _execute.Invoke(parameter);
            }
            else
            {
                _executePlain.Invoke();
            }
        }
    }
}
