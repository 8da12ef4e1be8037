using Ellemex.Framework.Foundation;
print("Hello [Name], from [Place]".NamedFormat("Name", "Ada", "Place", "Paris"));
print(CultureInfoHelper.CreateFrom3LetterWindowsName("FRC"));
print(CultureInfoHelper.GetAlternateCulture(new System.Globalization.CultureInfo("fr-CA")));
