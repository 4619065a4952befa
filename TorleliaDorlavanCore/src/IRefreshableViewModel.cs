/*
 * Contract for refreshable view models: a refresh command, start and finish callbacks, a busy flag
 * and an empty-label flag.
 */
using System;
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
    public interface IRefreshableViewModel
    {
        MvxAsyncCommand RefreshCommand { get; }
        Action RefreshStarted { get; set; }
        Action RefreshFinished { get; set; }
        bool IsRefreshing { get; set; }
        bool ShowEmptyLabel { get; set; }
    }
}
