// Stand-in for the NativeReviewRequest plugin: the store's review dialog is a device API this machine lacks.
using UnityEngine;

public class NativeReviewRequest
{
	public static void RequestReview()
	{
		Debug.Log("NativeReviewRequest: no store review dialog on this machine");
	}
}
