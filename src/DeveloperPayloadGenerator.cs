using System;
using System.Text;

/// <summary>
/// The developer payload sent with a purchase: A(length) makes a random one and A() returns the
/// one this instance made, to compare with the payload the store sends back.
/// </summary>
public class DeveloperPayloadGenerator
{
	const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	static readonly Random random = new Random();

	string payload = string.Empty;

	public string A(int length)
	{
		StringBuilder builder = new StringBuilder(length);
		for (int i = 0; i < length; i++)
		{
			builder.Append(Characters[random.Next(Characters.Length)]);
		}
		payload = builder.ToString();
		return payload;
	}

	public string A()
	{
		return payload;
	}
}
