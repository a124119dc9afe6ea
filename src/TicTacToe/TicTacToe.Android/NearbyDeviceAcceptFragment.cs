/*
 * Asks the user whether to accept a nearby endpoint, showing its name as the message, and reports
 * the decision for its id to the host activity through NearbyDeviceAcceptListener. Id and name are
 * kept in the Arguments bundle and copied into fields in OnAttach, which runs before
 * OnCreateDialog reads the name.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.App.AlertDialog;

namespace TicTacToe
{
	public class NearbyDeviceAcceptFragment : Android.Support.V4.App.DialogFragment
	{
		private NearbyDeviceAcceptFragment.NearbyDeviceAcceptListener _listener;
		private string _endpointId;
		private string _endpointName;

		public NearbyDeviceAcceptFragment()
		{
		}

		public NearbyDeviceAcceptFragment(string endpointId, string endpointName)
		{
			Arguments = new Bundle();
			Arguments.PutString("endpointId", endpointId);
			Arguments.PutString("endpointName", endpointName);
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			// This is null when the host activity does not implement the listener interface.
			_listener = context as NearbyDeviceAcceptListener;
			_endpointId = Arguments.GetString("endpointId");
			_endpointName = Arguments.GetString("endpointName");
		}

		public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			builder
				.SetTitle(Resource.String.accept_player2)
				.SetMessage(_endpointName)
				.SetPositiveButton(Android.Resource.String.Ok, OnOK)
				.SetNegativeButton(Android.Resource.String.Cancel, OnCancel);

			return builder.Create();
		}

		private void OnOK(object sender, DialogClickEventArgs e)
		{
			_listener.OnNearbyDeviceAccept(_endpointId);
		}

		private void OnCancel(object sender, DialogClickEventArgs e)
		{
			_listener.OnNearbyDeviceAcceptCancel(_endpointId);
		}

		public override void OnCancel(IDialogInterface dialog)
		{
			// A back press or a touch outside cancels the dialog without any button, so this
			// override reports the same cancel as the negative button.
			base.OnCancel(dialog);
			_listener.OnNearbyDeviceAcceptCancel(_endpointId);
		}

		public interface NearbyDeviceAcceptListener
		{
			void OnNearbyDeviceAcceptCancel(string endpointId);
			void OnNearbyDeviceAccept(string endpointId);
		}

	}
}
