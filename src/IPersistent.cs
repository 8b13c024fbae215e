/*
 * Lets a type save its state to, and restore it from, a zip archive.
 */
using Ionic.Zip;

internal interface IPersistent
{
	void Load(ZipFile zip);

	void Save(ZipFile zip);
}
