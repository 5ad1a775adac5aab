// Stand-in for nopCommerce (written from the plug-in's calls): data provider over SQLite through linq2db.
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// SQLite database named by the connection string "ConnectionStrings:Nop" (a relative file path is taken from the
/// host's base directory). Entities map by convention: table = class name (or an INameCompatibility name), Id = identity
/// primary key, every public read/write property of a simple type = a column (enum wrappers are not stored).
/// </summary>
public partial class NopDataProvider : INopDataProvider, IDisposable
{
    #region Fields

    private static readonly Type[] _columnTypes =
    [
        typeof(int), typeof(long), typeof(string), typeof(bool), typeof(decimal), typeof(double), typeof(float),
        typeof(DateTime), typeof(Guid), typeof(byte[])
    ];

    private static readonly object _mappingLock = new();
    private static readonly Dictionary<Type, string> _tableNames = new();
    private static readonly Dictionary<(Type, string), string> _columnNames = new();
    private static readonly HashSet<Type> _mappedTypes = new();
    private static MappingSchema _mappingSchema;

    private readonly string _connectionString;
    private DataContext _dataContext;
    private MappingSchema _dataContextMappingSchema;

    #endregion

    #region Ctor

    public NopDataProvider(IConfiguration configuration, IEnumerable<INameCompatibility> nameCompatibilities)
    {
        _connectionString = GetConnectionString(configuration);

        lock (_mappingLock)
        {
            foreach (var nameCompatibility in nameCompatibilities)
            {
                foreach (var (type, name) in nameCompatibility.TableNames.Where(pair => _tableNames.GetValueOrDefault(pair.Key) != pair.Value))
                {
                    _tableNames[type] = name;
                    _mappingSchema = null;
                }

                foreach (var (key, name) in nameCompatibility.ColumnName.Where(pair => _columnNames.GetValueOrDefault(pair.Key) != pair.Value))
                {
                    _columnNames[key] = name;
                    _mappingSchema = null;
                }
            }
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the SQLite connection string with the file path made absolute (its folder is created).
    /// </summary>
    internal static string GetConnectionString(IConfiguration configuration)
    {
        // In this stub the connection string is read from the configuration's
        // ConnectionStrings:Nop, with a SQLite file as fallback and its folder created.
        // nopCommerce instead takes the provider and connection string from its own data settings,
        // and its built-in providers target SQL Server, MySQL and PostgreSQL.
        var builder = new SqliteConnectionStringBuilder(configuration.GetConnectionString("Nop") ?? "Data Source=App_Data/nop.db");

        if (!string.IsNullOrEmpty(builder.DataSource) && builder.DataSource != ":memory:")
        {
            builder.DataSource = Path.Combine(AppContext.BaseDirectory, builder.DataSource);
            Directory.CreateDirectory(Path.GetDirectoryName(builder.DataSource)!);
        }

        return builder.ToString();
    }

    private static bool IsColumn(PropertyInfo property)
    {
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

        return property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && _columnTypes.Contains(type);
    }

    /// <summary>
    /// Gets the mapping schema with the entity type mapped; a new type brings in every entity type of its assembly and
    /// of this one, and the schema is built again (also after new names came).
    /// </summary>
    private static MappingSchema GetMappingSchema(Type entityType)
    {
        lock (_mappingLock)
        {
            if (_mappedTypes.Contains(entityType) && _mappingSchema != null)
                return _mappingSchema;

            _mappedTypes.Add(entityType);
            _mappedTypes.UnionWith(new[] { typeof(BaseEntity).Assembly, entityType.Assembly }.Distinct()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && typeof(BaseEntity).IsAssignableFrom(type)));

            var builder = new FluentMappingBuilder(new MappingSchema());
            foreach (var type in _mappedTypes)
            {
                builder.HasAttribute(type, new TableAttribute(_tableNames.GetValueOrDefault(type, type.Name)) { IsColumnAttributeRequired = true });

                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(IsColumn))
                {
                    var isId = property.Name == nameof(BaseEntity.Id);
                    builder.HasAttribute(property, new ColumnAttribute(_columnNames.GetValueOrDefault((type, property.Name), property.Name))
                    {
                        IsPrimaryKey = isId,
                        IsIdentity = isId
                    });
                }
            }

            _mappingSchema = builder.Build().MappingSchema;

            return _mappingSchema;
        }
    }

    /// <summary>
    /// Gets a data context whose mapping knows the entity type (one context per provider; it opens a connection per query).
    /// </summary>
    private DataContext GetDataContext(Type entityType)
    {
        var mappingSchema = GetMappingSchema(entityType);

        // This stub keeps one DataContext per provider and replaces it only when the shared
        // mapping schema has been rebuilt. nopCommerce's providers create a fresh data connection
        // for each operation.
        if (_dataContext == null || _dataContextMappingSchema != mappingSchema)
        {
            _dataContext?.Dispose();
            _dataContextMappingSchema = mappingSchema;
            _dataContext = new DataContext(new DataOptions()
                .UseSQLite(_connectionString, SQLiteProvider.Microsoft)
                .UseMappingSchema(mappingSchema));
        }

        return _dataContext;
    }

    private void CreateTable<TEntity>() where TEntity : BaseEntity
    {
        GetDataContext(typeof(TEntity)).CreateTable<TEntity>(tableOptions: TableOptions.CreateIfNotExists);
    }

    #endregion

    #region Methods

    public void CreateTables(IEnumerable<Type> entityTypes)
    {
        var createTable = typeof(NopDataProvider).GetMethod(nameof(CreateTable), BindingFlags.NonPublic | BindingFlags.Instance)!;

        foreach (var entityType in entityTypes)
            createTable.MakeGenericMethod(entityType).Invoke(this, null);
    }

    public IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity
    {
        return GetDataContext(typeof(TEntity)).GetTable<TEntity>();
    }

    public void BulkInsertEntities<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        GetDataContext(typeof(TEntity)).GetTable<TEntity>().BulkCopy(entities);
    }

    public async Task InsertEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        var dataContext = GetDataContext(typeof(TEntity));
        await using var transaction = await dataContext.BeginTransactionAsync();

        foreach (var entity in entities)
            entity.Id = await dataContext.InsertWithInt32IdentityAsync(entity);

        await transaction.CommitTransactionAsync();
    }

    public async Task UpdateEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        var dataContext = GetDataContext(typeof(TEntity));
        await using var transaction = await dataContext.BeginTransactionAsync();

        foreach (var entity in entities)
            await dataContext.UpdateAsync(entity);

        await transaction.CommitTransactionAsync();
    }

    public Task<int> DeleteEntitiesAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : BaseEntity
    {
        return GetDataContext(typeof(TEntity)).GetTable<TEntity>().Where(predicate).DeleteAsync();
    }

    public void Dispose()
    {
        _dataContext?.Dispose();
    }

    #endregion
}
