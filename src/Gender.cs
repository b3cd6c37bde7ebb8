/// <summary>
/// The avatar's gender, used as a type-safe enum: MALE and FEMALE are the only instances, so they
/// compare by reference. The name is what the server stores ("M" or "F") and what gendered bundle
/// subtypes end with, for example "MDA_F".
/// </summary>
public class Gender
{
	public static readonly Gender MALE = new Gender("M");
	public static readonly Gender FEMALE = new Gender("F");

	public readonly string name;

	private Gender(string name)
	{
		this.name = name;
	}

	public override string ToString()
	{
		return name;
	}
}
