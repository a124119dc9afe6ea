/*
 * Shows a dialog with a nickname text field and reports the entered text, together with a P2Mode,
 * to the host activity through EnterNicknameListener. The mode travels in the fragment's Arguments
 * bundle and is read back into a field when the fragment attaches, before the dialog is built.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.App.AlertDialog;

namespace TicTacToe
{
	public class EnterNicknameFragment : Android.Support.V4.App.DialogFragment
	{
		private EnterNicknameFragment.EnterNicknameListener _listener;
		private P2Mode _mode;

		public EnterNicknameFragment()
		{
		}

		public EnterNicknameFragment(P2Mode mode)
		{
			// Keeping the mode in Arguments rather than only in a field lets it be restored when
			// the platform recreates the fragment through the parameterless constructor.
			Arguments = new Bundle();
			Arguments.PutInt("mode", (int)mode);
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			_listener = context as EnterNicknameListener;
			_mode = (P2Mode)Arguments.GetInt("mode");
		}

		public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			// Get the layout inflater
			LayoutInflater inflater = this.RequireActivity().LayoutInflater;
			// Inflate and set the layout for the dialog
			// Pass null as the parent view because it is going in the dialog layout
			builder
				.SetView(inflater.Inflate(Resource.Layout.enter_nickname, null))
				.SetPositiveButton(Android.Resource.String.Ok, OnOK)
				.SetNegativeButton(Android.Resource.String.Cancel, OnCancel);

			return builder.Create();
		}

		private void OnOK(object sender, DialogClickEventArgs e)
		{
			// The text field comes from the enter_nickname layout inflated in OnCreateDialog.
			EditText edit = Dialog.FindViewById<EditText>(Resource.Id.editNickname);
			_listener.OnEnterNickname(edit.Text, _mode);
		}

		private void OnCancel(object sender, DialogClickEventArgs e)
		{
			
		}

		public interface EnterNicknameListener
		{
			void OnEnterNickname(string nickname, P2Mode mode);
		}

	}
}
