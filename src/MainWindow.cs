using System.Text;
using Gtk;
using Stetic;
using MonitoringApp.Code.App;
using MonitoringApp.Custom;

public class MainWindow : Gtk.Window
{
	public MainWindow () : 
			base (Gtk.WindowType.Toplevel)
	{
		// Build must run first; it shows the window, so GdkWindow exists when its title is set
		// here.
		this.Build ();
        this.GdkWindow.Title = "MonitoringApp";
        // Set before loading so the backup code can reach this window; loading ends the
        // process on a missing config.
        CreateMDDir.mainWindow = this;
        CreateMDDir.CreateMDDirForInit();
        
	}

	protected void OnDeleteEvent (object sender, Gtk.DeleteEventArgs a)
	{
		Gtk.Application.Quit ();
		// Setting RetVal to true marks the delete event as handled after quitting.
		a.RetVal = true;
	}

	protected virtual void Build ()
	{
		Stetic.Gui.Initialize (this);
		this.Name = "MainWindow";
		this.Title = Mono.Unix.Catalog.GetString ("MainWindow");
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
		if (this.Child != null) {
			this.Child.ShowAll ();
		}
		this.DefaultWidth = 0;
		this.DefaultHeight = 0;
		this.Show ();
		this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
	}
}
