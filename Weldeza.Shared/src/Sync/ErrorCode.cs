namespace Weldeza.Shared.Models.Sync;

/// <summary>
/// The value 2 lies below the 100 to 599 HTTP status range, so both kinds of code can share one
/// field.
/// </summary>
public enum ErrorCode
{
	//Intended so it doesn't clash with HTTP error codes
	Skipped = 2
}
