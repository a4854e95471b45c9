namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// CustomMetaDataType, alias for KnownDataTypes.
/// </summary>
public enum CustomMetaDataType
{
    /// <summary>
    /// TextField.
    /// </summary>
    TextField = 0,

    /// <summary>
    /// TextArea.
    /// </summary>
    TextArea = 1,

    /// <summary>
    /// Link.
    /// </summary>
    Link = 2,

    /// <summary>
    /// Select.
    /// </summary>
    Select = 3,

    /// <summary>
    /// MultiSelect.
    /// </summary>
    MultiSelect = 4,

    /// <summary>
    /// CheckBox.
    /// </summary>
    CheckBox = 5,

    /// <summary>
    /// Table.
    /// </summary>
    Table = 6,

    /// <summary>
    /// Attachment.
    /// </summary>
    Attachment = 7,

    /// <summary>
    /// DateTime.
    /// </summary>
    DateTime = 8,

    /// <summary>
    /// Date.
    /// </summary>
    Date = 9,

    /// <summary>
    /// Markdown.
    /// </summary>
    Markdown = 10,

    /// <summary>
    /// Mermaid Diagram.
    /// </summary>
    MermaidDiagram = 11,

    /// <summary>
    /// Shared numeric.
    /// </summary>
    Number = 12,

    /// <summary>
    /// Documentation image reference.
    /// </summary>
    Image = 14,

    /// <summary>
    /// Documentation shared file/snippet reference.
    /// </summary>
    SharedFile = 15,

    /// <summary>
    /// Documentation link to another documentation object.
    /// </summary>
    ItemLink = 16,
    CustomStaticSplitTable = 17,
    CustomStaticTable = 18,
    CustomStaticBigTable = 19,
    IDNameTable = 20,
    DataCaptureOperation = 21,
    Site = 22,
    Dropdown = Select,
    SingleSelect = Select,
    StaticDropDown = Select,
    Multi_Select_Dropdown = MultiSelect,
    SelectableList = MultiSelect,
    FreeText = TextField,
    URL = Link,
    LinkToDocument = ItemLink,
    IsActive = CheckBox,
    Multi_Drag_multi_Select_Dropdown = 23,
    ListOfValues = 24,
    UniqueIdentity = 25,
    StaticRadioButton = 26,
    StaticList = 27,
    DynamicEnumeration = 28,
    BooleanAsCheckBox = CheckBox,
    MultiSelectList = MultiSelect,
    SelectList = Select,
    SpecialComparableTableLayout = 29,
    File = 30,
    MultiChoice = MultiSelect,
    SingleChoice = Select,
    UserList = 31,
    Boolean = CheckBox,
    String = TextField,
    Connection = 32,
    CostCenter = 33,
    Role = 34,
    Text = TextField,
    List = 35,
    User = 36,
    UserGroup = 37,
    Select_Value = Select,
    Tags = 38
}
