/*
 * Declares one operation that takes a parent Type and returns an EntityContainerFolderNode
 * registered under it as a sub-folder.
 */
using System;
using Lordetro.Em2s.Application.Web.API;

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree
{
    public interface IInfluxConfigurationTreeViewExtensionService
    {
        EntityContainerFolderNode RegisterEntitySubFolder(Type parentType);
    }
}
