// Stand-in for nopCommerce (written from the plug-in's calls): base of the stored entities.
namespace Nop.Core;

/// <summary>
/// Base of every stored entity; Id is the table's identity key.
/// </summary>
public abstract partial class BaseEntity
{
    public int Id { get; set; }
}
