/*
 * Lists nearby devices from an adapter given by the caller and tells the host activity, through
 * NearbyDevicesListener, which position was picked or that the list was cancelled. Item clicks go
 * to a handler attached directly to the dialog's ListView, because the builder gets no click
 * listener.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.App.AlertDialog;

namespace TicTacToe
{
	public class NearbyDevicesFragment : Android.Support.V4.App.DialogFragment
	{
		private NearbyDevicesFragment.NearbyDevicesListener _listener;
		private IListAdapter _adapter;

		public NearbyDevicesFragment(IListAdapter adapter)
		{
			_adapter = adapter;
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			_listener = context as NearbyDevicesListener;
		}

		public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			LayoutInflater inflater = this.RequireActivity().LayoutInflater;
			builder
				.SetTitle(Resource.String.nearby_devices)
				.SetAdapter(_adapter, (IDialogInterfaceOnClickListener)null)
				.SetNegativeButton(Android.Resource.String.Cancel, OnCancel);

			AlertDialog dialog = builder.Create();
			dialog.ListView.ItemClick += ListView_ItemClick;

			return dialog;
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The first entry of nearby_devices_searching acts as a placeholder. Clicking an item
			// whose text matches it does nothing, so the dialog stays open.
			string s = Resources.GetStringArray(Resource.Array.nearby_devices_searching)[0];
			if (_adapter.GetItem(e.Position).ToString() != s)
			{
				// The dialog is dismissed before the listener runs, and e.Position is passed on
				// unchanged as the device index.
				Dismiss();
				_listener.OnNearbyDevicesSelect(e.Position);
			}
		}

		private void OnCancel(object sender, DialogClickEventArgs e)
		{
			_listener.OnNearbyDevicesCancel();
		}

		public override void OnCancel(IDialogInterface dialog)
		{
			base.OnCancel(dialog);
			_listener.OnNearbyDevicesCancel();
		}

		public interface NearbyDevicesListener
		{
			void OnNearbyDevicesCancel();
			/// <param name="index">device index</param>
			void OnNearbyDevicesSelect(int index);
		}

	}
}
