/*
 * The seven Windows registry root hives; HKEY_CLASSES_ROOT is 0, the default.
 */
namespace WelviMex.ZenmeLia.Codebook.Application {
	public enum RegistryRootKeys {
		HKEY_CLASSES_ROOT,
		HKEY_CURRENT_CONFIG,
		HKEY_CURRENT_USER,
		HKEY_DYN_DATA,
		HKEY_LOCAL_MACHINE,
		HKEY_PERFORMANCE_DATA, 
		HKEY_USERS
	}
}
