using System.Collections.Generic;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Helpers;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// Receives every view-model request as the platform presenter does: a request with a live host for its
    /// navigation goes to that host; otherwise it is wrapped for its host view model, which is shown and told to
    /// set up its first child.
    /// </summary>
    public class ConsolePresenter : IMvxViewDispatcher, ICustomPresenter
    {
        private readonly object _lock = new object();
        private readonly Dictionary<PrimaryNavigation, IChildViewHost> _hosts = new Dictionary<PrimaryNavigation, IChildViewHost>();
        private readonly MvxViewModelLoader _loader = new MvxViewModelLoader();
        private readonly WorkTracker _uiThread;

        /// <summary>Views are built as on the UI thread: under the tracker, which counts the async work they start.</summary>
        public ConsolePresenter(WorkTracker uiThread)
        {
            _uiThread = uiThread;
        }

        /// <summary>The host view model on screen (the side menu or the connection-help host).</summary>
        public IMvxViewModel CurrentHost { get; private set; }

        /// <summary>The screen shown inside the host.</summary>
        public IMvxViewModel Current { get; private set; }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            lock (_lock)
            {
                _uiThread.Run(() => Show(request));
                return true;
            }
        }

        private void Show(MvxViewModelRequest request)
        {
            request.AssertRequestIsNotForHost();
            var navigation = request.NavigationType();
            if (_hosts.TryGetValue(navigation, out var host))
            {
                host.Show(request);
                return;
            }
            var hostViewModel = _loader.LoadViewModel(request.HostRequest());
            foreach (var other in new List<IChildViewHost>(_hosts.Values))
                other.CloseHost();
            RegisterHost(new ConsoleHostView(this, navigation, hostViewModel));
            ((IHostViewModel)hostViewModel).SetupBaseChild();
        }

        public void RegisterHost(IChildViewHost host) => _hosts[host.NavigationType] = host;

        public void DeRegisterHost(IChildViewHost host) => _hosts.Remove(host.NavigationType);

        /// <summary>The view that goes away is told so; the new one is reported to analytics.</summary>
        private void Present(IMvxViewModel host, IMvxViewModel screen)
        {
            if (Current is IViewVisibility hiding && Current != screen)
                hiding.ViewIsHiding();
            CurrentHost = host;
            Current = screen;
            if (screen is IAnalyticView analyticView)
                AnalyticTracker.TrackViewPresented(analyticView.ScreenName);
        }

        /// <summary>The console form of a host view: it builds and starts each child it is asked to show.</summary>
        private class ConsoleHostView : IChildViewHost
        {
            private readonly ConsolePresenter _presenter;
            private readonly IMvxViewModel _hostViewModel;

            public ConsoleHostView(ConsolePresenter presenter, PrimaryNavigation navigation, IMvxViewModel hostViewModel)
            {
                _presenter = presenter;
                NavigationType = navigation;
                _hostViewModel = hostViewModel;
            }

            public PrimaryNavigation NavigationType { get; }

            public void Show(MvxViewModelRequest request)
            {
                _presenter.Present(_hostViewModel, _presenter._loader.LoadViewModel(request));
            }

            public void CloseHost()
            {
                _presenter.DeRegisterHost(this);
            }
        }
    }
}
