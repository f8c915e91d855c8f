/*
 * Starts the server from a view and announces that the application is configured. Start sets
 * StartingServer, which disables the action through CanStart. It then awaits the server start,
 * publishes ApplicationConfiguredMessage on the UI thread, and clears the flag whether or not the
 * start threw.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using Caliburn.Micro;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Manager.Services;
using priroRo.Organizer.OP.Manager.Views;
using NLog;
using PostSharp.Patterns.Diagnostics;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class StartServerViewModel : Screen
    {
		#region Fields

	    private readonly IEventAggregator _eventAggregator;
		private IWindowManager _windowManager;
        private bool _startingServer;
        #endregion

		#region Constructors and Destructors

	    public StartServerViewModel(IEventAggregator eventAggregator, IWindowManager windowManager)
        {
            _eventAggregator = eventAggregator;

            _windowManager = windowManager;
        }

        #endregion

		#region Public Properties

	    public bool StartingServer
	    {
		    get { return _startingServer; }
		    set
		    {
			    _startingServer = value;
			    NotifyOfPropertyChange(() => StartingServer);
			    // CanStart is derived from this flag, so its change must also be announced, or the
			    // Start action's enabled state would go stale.
			    NotifyOfPropertyChange(() => CanStart);
		    }
	    }

		#endregion

		#region Public Methods and Operators

		[Log]
	    public async Task Start()
        {
	        StartingServer = true;
			
			// The flag is reset even if the server start throws, so the user can try again.
			try
			{
				await priroRoOrganizerServer.Start();
				
		        // Reached only when the start completes without throwing; on failure the exception
		        // propagates and no message is sent.
		        _eventAggregator.PublishOnUIThreadAsync(new ApplicationConfiguredMessage());
			}
			finally
			{
				StartingServer = false;
			}
		}

	    #endregion

	    public bool CanStart => !StartingServer;
    }
}
