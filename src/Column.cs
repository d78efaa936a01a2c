/*
 * Holds the settings of one table column for editing in a property grid. The grid reads the
 * Category, Description and DefaultProperty attributes, and the TypeConverter attributes on Type,
 * ForeignKeyTable and ForeignKeyColumn supply drop-down lists. Those converters open connections
 * from the public SQLServer and Database fields, so both must be set before the grid shows a list.
 * CompareTo orders primary-key columns ahead of the rest and then by name. ToString supplies the
 * display text.
 */
namespace SQLSeverConsole 
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

  /// <summary>
  /// The grid selects Name first when a column is shown.
  /// </summary>
  [DefaultProperty("Name")]
  public class Column : IComparable
  {
    #region Private Instance Variables

    /// <summary>
    /// Name, Type and Length start as empty strings, so ToString and the converters never see null
    /// unless a caller assigns it.
    /// </summary>
    private string name = "";

    private string type = "";

    /// <summary>
    /// Length is kept as text, not a number, so any value the user types is stored as entered.
    /// </summary>
    private string length = "";

    /// <summary>
    /// Precision and Scale default to 0 and are not checked against Type.
    /// </summary>
    private int precision;

    private int scale;

    #endregion

    #region Public Properties

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("This is the precision of the numeric or decimal type.")]
    public int Precision
    {
      get
      {
        return this.precision;
      }
      set
      {
        this.precision = value;
      }
    }

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("This is the scale of the numeric or decimal type.")]
    public int Scale
    {
      get
      {
        return this.scale;
      }
      set
      {
        this.scale = value;
      }
    }

    [TypeConverterAttribute(typeof(ColumnFKTableListTypeConverter))]
    [CategoryAttribute("Foreign Key Settings")]
    [DescriptionAttribute("This is the table that this column references.")]
    public string ForeignKeyTable
    {
      get
      {
        return this.foreignKeyTable;
      }
      set
      {
        this.foreignKeyTable = value;
      }
    }

    /// <summary>
    /// The list for this property depends on ForeignKeyTable and Type, because the converter offers
    /// only columns of that table with a matching type. Set those two before opening it, otherwise
    /// the list is empty.
    /// </summary>
    [TypeConverterAttribute(typeof(ColumnFKColumnsListTypeConverter))]
    [CategoryAttribute("Foreign Key Settings")]
    [DescriptionAttribute("This is the column in the foreign key table that this column references.")]
    public string ForeignKeyColumn
    {
      get
      {
        return this.foreignKeyColumn;
      }
      set
      {
        this.foreignKeyColumn = value;
      }
    }

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("This is the default value that the column will be set to.")]
    public string Default
    {
      get
      {
        return this._default;
      }
      set
      {
        this._default = value;
      }
    }

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("This column will allow nulls if set to true.")]
    public bool AllowsNulls
    {
      get
      {
        return this.allowsNulls;
      }
      set
      {
        this.allowsNulls = value;
      }
    }

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("This column is part of the primary key for the table.")]
    public bool IsPrimaryKey
    {
      get
      {
        return this.isPrimaryKey;
      }
      set
      {
        this.isPrimaryKey = value;
      }
    }

    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("Column Name")]
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }
		
    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("Column Data Type")]
    [TypeConverterAttribute(typeof(ColumnDataTypeConverter))]
    public string Type
    {
      get
      {
        return this.type;
      }
      set
      {
        this.type = value;
      }
    }
		
    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("Length")]
    public string Length
    {
      get
      {
        return this.length;
      }
      set
      {
        this.length = value;
      }
    }
		
    [CategoryAttribute("Identity Settings")]
    [DescriptionAttribute("Is Identity")]
    public bool IsIdentity
    {
      get
      {
        return this.isIdentity;
      }
      set
      {
        this.isIdentity = value;
      }
    }
		
    [CategoryAttribute("Identity Settings")]
    [DescriptionAttribute("Identity Seed")]
    public int IdentitySeed
    {
      get
      {
        return this.identitySeed;
      }
      set
      {
        this.identitySeed = value;
      }
    }
		
    [CategoryAttribute("Identity Settings")]
    [DescriptionAttribute("Identity Increment")]
    public int IdentityIncrement
    {
      get
      {
        return this.identityIncrement;
      }
      set
      {
        this.identityIncrement = value;
      }
    }
		
    [CategoryAttribute("Column Settings")]
    [DescriptionAttribute("Is Row GUID")]
    public bool IsRowGUID
    {
      get
      {
        return this.isRowGUID;
      }
      set
      {
        this.isRowGUID = value;
      }
    }
		
    #endregion

    #region Public Instance Variables

    /// <summary>
    /// Both IDs default to 0.
    /// </summary>
    public int TableID = 0;
		
    public int ColumnID = 0;

    /// <summary>
    /// Both SQLServer and Database are read by the converters to build their connection strings.
    /// </summary>
    public SQLServer SQLServer;
    
		public Database Database;

    public Table Table;

    public View View;

    public Rule Rule;

    public System.Collections.ArrayList ConstraintsArrayList = new System.Collections.ArrayList();
		
    public bool UILoaded = false;

    public bool IsNewColumn = false;


    #endregion
    
    #region Private Member Variables

    private string foreignKeyTable = "";

    private string foreignKeyColumn = "";

    private string _default = "";

    private bool allowsNulls = false;

    private bool isIdentity = false;

    private int identitySeed = 0;

    private int identityIncrement = 0;

    private bool isRowGUID = false;

    private bool isPrimaryKey = false;

    #endregion
    
    public Column()
    {
    }

    /// <summary>
    /// rhs must be a Column, because the cast throws otherwise. For columns b (key), a and c (key),
    /// sorting gives b, c, a: the two key columns first, compared by name, then the rest.
    /// </summary>
    public int CompareTo(object rhs)
    {
      Column colRhs = (Column) rhs;
      if(this.IsPrimaryKey == colRhs.IsPrimaryKey)
      {
        // When both or neither are primary keys, the order falls back to string comparison of the
        // names.
        return this.Name.CompareTo(colRhs.Name);
      }
      else
      {
        if(this.IsPrimaryKey && !colRhs.IsPrimaryKey)
        {
          return -1;
        }
        else if(!this.IsPrimaryKey && colRhs.IsPrimaryKey)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
    }

    /// <summary>
    /// Lists and combo boxes that hold Column objects show this name.
    /// </summary>
    public override string ToString()
    {
      return this.Name;
    }
  }
} 
