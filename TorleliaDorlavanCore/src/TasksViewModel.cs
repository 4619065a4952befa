/*
 * Shows the user's open tasks as generic list items and lets them mark one as done. Each time the
 * view shows, the refresh fetches tasks from the general data service and wraps each one in a
 * SimpleDataItem whose Data holds the task object. MarkTaskAsDoneCommand reads the task back from
 * Data, asks for confirmation, sends the update and refreshes again. Setting List also updates
 * ShowEmptyLabel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace Torlelia.Dorlavan.Core
{
    public class TasksViewModel : BaseRefreshableViewModel
    {
        public TasksViewModel()
        {
            Title = "Taken & Signaleringen";
        }

        List<SimpleDataItem> _list;
        public List<SimpleDataItem> List
        {
            get => _list;
            set
            {
                // SetProperty returns false when the same reference is set again, so the empty
                // label is recomputed only on a real change; a null list and an empty list both
                // show it.
                if (SetProperty(ref _list, value))
                    ShowEmptyLabel = _list == null || _list.Count == 0;
            }
        }

        public override void OnViewShow()
        {
            base.OnViewShow();
            // Refreshing on every appearance reloads the tasks each time the user comes back to
            // this screen.
            RefreshCommand.Execute();
        }

        protected override bool IsRootViewModel => true;

        public IMvxCommand MarkTaskAsDoneCommand => new MvxCommand<SimpleDataItem>(async (t) =>
        {
            // Items whose Data is not a DorlavanTask are ignored; a null item would throw here.
            if (!(t.Data is DorlavanTask tsk))
                return;

            var confirmed = await UserDialogs.Instance.ConfirmAsync("Wilt u deze taak afronden?", null, "Ja", "Nee");
            if (confirmed)
            {
                Analytics.TrackEvent("Event_Tasks_MarkTaskDone");
                // Done is set on the local object before the update call, and the list is reloaded
                // afterwards without checking the update's result.
                tsk.Done = true;
                await HandleResult(MvvmCross.Mvx.Resolve<IGeneralDataService>().UpdateDorlavanTask(tsk));
                RefreshCommand.Execute();
            }
        });


        public override async Task RefreshCommandImplementation()
        {
            var dorlavanTasks = await MvvmCross.Mvx.Resolve<IGeneralDataService>().GetDorlavanTasks().GetDataOnSuccess();
            // A failed fetch gives null, which clears the list and so shows the empty label.
            if (dorlavanTasks == null)
                List = null;
            else
                List = dorlavanTasks.Select(i => new SimpleDataItem()
                {
                    Data = i,
                    HeaderText = "Taak (Prio: " + i.Priority + ")",
                    SubText = "AFRONDEN",
                    Text = i.ToLongString(),
                }).ToList();
        }
    }
}
