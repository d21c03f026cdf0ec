/*
 * Tests NavFolderModel, the tree that backs the folder sidebar: sorting and levels on add, lookup
 * of a folder and its parent at any depth, moving, renaming, removing and expanding. Tree builds a
 * fresh five-node tree for each test, so no test sees another's changes.
 */
using Domain.Models;
using Xunit;

namespace MySafe.Tests;

/// <summary>
/// The folder tree behind the sidebar and the "move to folder" dialog.
/// </summary>
public class NavFolderModelTests
{
    /// <summary>
    /// A new Guid each time, so FindFolder and RemoveFolder can tell the folders apart.
    /// </summary>
    private static NavFolderModel Folder(string name) => new() { Id = Guid.NewGuid(), Name = name };

    // root -> { a -> { b -> { c } }, z }
    private static (NavFolderModel root, NavFolderModel a, NavFolderModel b, NavFolderModel c, NavFolderModel z) Tree()
    {
        var root = Folder("root");
        var a = Folder("a");
        var b = Folder("b");
        var c = Folder("c");
        var z = Folder("z");
        // z is added before a, so the sort check cannot pass by insertion order.
        root.AddFolder(z);
        root.AddFolder(a);
        a.AddFolder(b);
        b.AddFolder(c);
        return (root, a, b, c, z);
    }

    [Fact]
    public void AddFolder_SortsByNameAndSetsLevel()
    {
        var (root, a, b, c, z) = Tree();

        // Children come back sorted by name whatever order they were added in.
        Assert.Equal(new[] { "a", "z" }, root.NavFolders.Select(f => f.Name));
        Assert.Equal(1, a.Level);
        // Level counts depth from the root: a is 1, b is 2, c is 3.
        Assert.Equal(3, c.Level);
        Assert.True(root.HasSubfolders);
    }

    [Fact]
    public void FindFolder_FindsDeepFolderAndItsParent_AndMissesUnknownId()
    {
        var (root, a, b, c, z) = Tree();

        Assert.Same(c, root.FindFolder(c.Id));
        var (found, parent) = root.FindFolderAndParent(c.Id);
        Assert.Same(c, found);
        Assert.Same(b, parent);
        Assert.Null(root.FindFolder(Guid.NewGuid()));
        Assert.True(root.HasFolder(c.Id));
        Assert.False(z.HasFolder(c.Id));
    }

    [Fact]
    public void MoveFolder_DetachesSubtreeSoItCanBeAddedUnderAnother()
    {
        var (root, a, b, c, z) = Tree();

        // MoveFolder only detaches b from a; the caller attaches it under its new parent.
        a.MoveFolder(b);
        z.AddFolder(b);

        Assert.False(a.HasSubfolders);
        Assert.Same(b, root.FindFolderAndParent(b.Id).Item1);
        Assert.Same(z, root.FindFolderAndParent(b.Id).Item2);
        // The subtree travels with the moved folder.
        Assert.Same(c, z.FindFolder(c.Id));
    }

    [Fact]
    public void FindAndRenameFolder_RenamesDeepFolder()
    {
        var (root, a, b, c, z) = Tree();

        root.FindAndRenameFolder(c.Id, "renamed");

        Assert.Equal("renamed", c.Name);
        Assert.Equal("b", b.Name);
    }

    [Fact]
    public void RemoveFolder_RemovesDirectChildAndClearsItsSubtree_ButNotGrandchildren()
    {
        var (root, a, b, c, z) = Tree();

        // RemoveFolder looks only at direct children, so b, a grandchild of root, stays.
        root.RemoveFolder(b.Id);
        Assert.Same(b, root.FindFolder(b.Id));

        // Removing a also clears the child lists below it, so b and c drop out of the tree.
        root.RemoveFolder(a.Id);
        Assert.Null(root.FindFolder(a.Id));
        Assert.Null(root.FindFolder(c.Id));
        Assert.Empty(a.NavFolders);
        Assert.Empty(b.NavFolders);
    }

    [Fact]
    public void ExpandIfIncludes_ExpandsAncestorsOfTheFolderOnly()
    {
        var (root, a, b, c, z) = Tree();

        // It returns true when the folder lies beneath and expands every ancestor, but not the
        // folder itself.
        Assert.True(root.ExpandIfIncludes(c.Id));

        Assert.True(root.IsExpanded);
        Assert.True(a.IsExpanded);
        Assert.True(b.IsExpanded);
        Assert.False(c.IsExpanded);
        Assert.False(z.IsExpanded);
        Assert.False(z.ExpandIfIncludes(c.Id));
    }
}
