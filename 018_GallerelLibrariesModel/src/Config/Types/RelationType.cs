/*
 * Relation kinds with values 0, 1, 2, 4, 8 and 16, each a separate bit.
 */
namespace Gallerel.Libraries.Model.Config.Types;

public enum RelationType
{
    Unknown = 0,

    ChildOfOther = 1,

    ParentOfOther = 2,

    OneToOne = 4,

    OneToMany = 8,

    ManyToMany = 16
}
