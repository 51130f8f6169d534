namespace WSECore
{
    /// <summary>
    /// How the host offers an extension.
    /// </summary>
    public enum WSEExtensionTypes
    {
        // Run from its menu items: MenuItemCount, MenuText, MenuTag, then InvokeAssembly with sMenuTag
        Menu,
        // The host shows ShellDocument and runs InvokeAssembly with oDoc
        ShellDocument
    }
}
