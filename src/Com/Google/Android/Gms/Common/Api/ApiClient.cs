/*
 * Result exposes a Status; ResultCallback receives one typed Result through onResult.
 */
namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result
	{
		Status getStatus();
	}

	public interface ResultCallback<R> where R : Result
	{
		void onResult (R arg_Result_1);
	}
}
