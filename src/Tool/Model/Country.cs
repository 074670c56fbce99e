/*
 * Holds three settable strings, with no logic, checks or change notification.
 */
namespace WakeOnLan.Tool.Model;

public class Country
{
	public string CountryLanguage { get; set; }
	public string CountryCode { get; set; }
	public string CountryFlagUri { get; set; }
}
