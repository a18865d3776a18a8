// Stand-in for the AppAny.Quartz.EntityFrameworkCore.Migrations(.SqlServer/.PostgreSQL/.SQLite) packages, which the
// package registry here does not serve; written from scratch with only the members this project calls.
// ModelBuilder.AddQuartz(q => q.UseSqlServer/UsePostgreSql/UseSqlite(...)) adds the Quartz.NET 3.x ADO job-store
// tables (QRTZ_JOB_DETAILS ... QRTZ_LOCKS) to an EF Core model as property-bag entity types, with the table and column
// names, column types, nullability, primary keys and foreign keys of Quartz's own tables_sqlServer.sql,
// tables_postgres.sql and tables_sqlite.sql (including the optional 3.17-3.19 columns MISFIRE_ORIG_FIRE_TIME,
// EXECUTION_GROUP, PREFERRED_NODE, PREFERRED_NODE_AUTO), so that EF migrations or EnsureCreated create what the
// AdoJobStore reads and writes. The prefix replaces "QRTZ_"; PostgreSQL names are lower case. Not reproduced: the
// SQLite script's DELETE_*_TRIGGER triggers (Quartz deletes child rows itself) and Quartz's lookup indexes.

using Microsoft.EntityFrameworkCore;

namespace AppAny.Quartz.EntityFrameworkCore.Migrations
{
    public enum QuartzDatabase { SqlServer, PostgreSql, Sqlite }

    /// <summary>Passed to the delegate of <see cref="QuartzModelBuilderExtensions.AddQuartz"/>; pick one database.</summary>
    public sealed class QuartzModelBuilder
    {
        internal QuartzModelBuilder(ModelBuilder model) => Model = model;

        public ModelBuilder Model { get; }

        public QuartzModelBuilder UseDatabase(QuartzDatabase database, string prefix = "QRTZ_", string schema = null)
        {
            QuartzTables.Add(Model, database, prefix ?? "QRTZ_", schema);
            return this;
        }
    }

    public static class QuartzModelBuilderExtensions
    {
        public static ModelBuilder AddQuartz(this ModelBuilder builder, Action<QuartzModelBuilder> configure)
        {
            configure(new QuartzModelBuilder(builder));
            return builder;
        }
    }

    internal static class QuartzTables
    {
        private const string Trigger = "SCHED_NAME s120!,TRIGGER_NAME s150!,TRIGGER_GROUP s150!,";

        // Column = "NAME type", type = kind letter, optional length (SQL Server[/SQLite]), then ! = NOT NULL or
        // ^ = NOT NULL on PostgreSQL only. The first Key columns form the primary key. Kinds (SQL Server / PostgreSQL /
        // SQLite): s nvarchar(n)/text/NVARCHAR(n), v nvarchar(n)/varchar(n)/NVARCHAR(n), l bigint, i int/integer,
        // c int/bigint/BIGINT, m int/smallint/INTEGER, b bit/bool/BIT, f = b NOT NULL DEFAULT false,
        // x varbinary(max)/bytea/BLOB, d numeric(13,4)/numeric/NUMERIC.
        private static readonly (string Name, int Key, string Columns)[] Tables =
        [
            ("JOB_DETAILS", 3, "SCHED_NAME s120!,JOB_NAME s150!,JOB_GROUP s150!,DESCRIPTION s250,JOB_CLASS_NAME s250!,IS_DURABLE b!,IS_NONCONCURRENT b!,IS_UPDATE_DATA b!,REQUESTS_RECOVERY b!,JOB_DATA x"),
            ("TRIGGERS", 3, Trigger + "JOB_NAME s150!,JOB_GROUP s150!,DESCRIPTION s250,NEXT_FIRE_TIME l,PREV_FIRE_TIME l,PRIORITY i,TRIGGER_STATE s16!,TRIGGER_TYPE s8!,START_TIME l!,END_TIME l,CALENDAR_NAME s200,MISFIRE_INSTR m,MISFIRE_ORIG_FIRE_TIME l,EXECUTION_GROUP v200,PREFERRED_NODE v200,PREFERRED_NODE_AUTO f,JOB_DATA x"),
            ("SIMPLE_TRIGGERS", 3, Trigger + "REPEAT_COUNT c!,REPEAT_INTERVAL l!,TIMES_TRIGGERED c!"),
            ("SIMPROP_TRIGGERS", 3, Trigger + "STR_PROP_1 s512,STR_PROP_2 s512,STR_PROP_3 s512,INT_PROP_1 i,INT_PROP_2 i,LONG_PROP_1 l,LONG_PROP_2 l,DEC_PROP_1 d,DEC_PROP_2 d,BOOL_PROP_1 b,BOOL_PROP_2 b,TIME_ZONE_ID s80"),
            ("CRON_TRIGGERS", 3, Trigger + "CRON_EXPRESSION s120/250!,TIME_ZONE_ID s80"),
            ("BLOB_TRIGGERS", 3, Trigger + "BLOB_DATA x"),
            ("CALENDARS", 2, "SCHED_NAME s120!,CALENDAR_NAME s200!,CALENDAR x!"),
            ("PAUSED_TRIGGER_GRPS", 2, "SCHED_NAME s120!,TRIGGER_GROUP s150!"),
            ("FIRED_TRIGGERS", 2, "SCHED_NAME s120!,ENTRY_ID s140!,TRIGGER_NAME s150!,TRIGGER_GROUP s150!,INSTANCE_NAME s200!,FIRED_TIME l!,SCHED_TIME l!,PRIORITY i!,STATE s16!,JOB_NAME s150,JOB_GROUP s150,IS_NONCONCURRENT b^,REQUESTS_RECOVERY b,EXECUTION_GROUP v200"),
            ("SCHEDULER_STATE", 2, "SCHED_NAME s120!,INSTANCE_NAME s200!,LAST_CHECKIN_TIME l!,CHECKIN_INTERVAL l!"),
            ("LOCKS", 2, "SCHED_NAME s120!,LOCK_NAME s40!"),
        ];

        internal static void Add(ModelBuilder model, QuartzDatabase db, string prefix, string schema)
        {
            var pg = db == QuartzDatabase.PostgreSql;
            string Name(string s) => pg ? s.ToLowerInvariant() : s;
            string Table(string t) => Name(prefix + t);
            string[] Cols(string list) => list.Split(',').Select(Name).ToArray();

            foreach (var (table, key, columns) in Tables)
            {
                var entity = model.SharedTypeEntity<Dictionary<string, object>>(Table(table));
                entity.ToTable(Table(table), schema);
                var names = new List<string>();
                foreach (var column in columns.Split(','))
                {
                    var parts = column.Split(' ');
                    var (name, spec) = (Name(parts[0]), parts[1]);
                    var required = spec.EndsWith('!') || spec[0] == 'f' || (pg && spec.EndsWith('^'));
                    var lengths = spec[1..].TrimEnd('!', '^').Split('/');
                    var (clr, store) = Map(spec[0], db, lengths[0], lengths[^1]);
                    if (!required && clr.IsValueType) clr = typeof(Nullable<>).MakeGenericType(clr);
                    var property = entity.Property(clr, name).HasColumnName(name).HasColumnType(store).IsRequired(required)
                        .HasColumnOrder(names.Count);
                    if (spec[0] == 'f') property.HasDefaultValue(false);
                    names.Add(name);
                }
                entity.HasKey(names.Take(key).ToArray()).HasName(Name("PK_" + prefix + table));
            }

            void ForeignKey(string table, string principal, string columns, DeleteBehavior onDelete) =>
                model.SharedTypeEntity<Dictionary<string, object>>(Table(table))
                    .HasOne(Table(principal)).WithMany()
                    .HasForeignKey(Cols(columns)).HasPrincipalKey(Cols(columns))
                    .OnDelete(onDelete).HasConstraintName(Name($"FK_{prefix}{table}_{prefix}{principal}"));

            foreach (var child in new[] { "SIMPLE_TRIGGERS", "SIMPROP_TRIGGERS", "CRON_TRIGGERS", "BLOB_TRIGGERS" })
                ForeignKey(child, "TRIGGERS", "SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP", DeleteBehavior.Cascade);
            ForeignKey("TRIGGERS", "JOB_DETAILS", "SCHED_NAME,JOB_NAME,JOB_GROUP", DeleteBehavior.NoAction);
        }

        private static (Type, string) Map(char kind, QuartzDatabase db, string length, string sqliteLength)
        {
            var (clr, sqlServer, postgres, sqlite) = kind switch
            {
                's' => (typeof(string), $"nvarchar({length})", "text", $"NVARCHAR({sqliteLength})"),
                'v' => (typeof(string), $"nvarchar({length})", $"varchar({length})", $"NVARCHAR({sqliteLength})"),
                'l' => (typeof(long), "bigint", "bigint", "BIGINT"),
                'i' => (typeof(int), "int", "integer", "INTEGER"),
                'c' => (typeof(long), "int", "bigint", "BIGINT"),
                'm' => (typeof(int), "int", "smallint", "INTEGER"),
                'b' or 'f' => (typeof(bool), "bit", "bool", "BIT"),
                'x' => (typeof(byte[]), "varbinary(max)", "bytea", "BLOB"),
                'd' => (typeof(decimal), "numeric(13,4)", "numeric", "NUMERIC"),
                _ => throw new ArgumentOutOfRangeException(nameof(kind)),
            };
            // The CLR type follows the store type where they differ (int on SQL Server, short for smallint).
            if (db == QuartzDatabase.SqlServer && kind == 'c') clr = typeof(int);
            if (db == QuartzDatabase.PostgreSql && kind == 'm') clr = typeof(short);
            return (clr, db switch { QuartzDatabase.SqlServer => sqlServer, QuartzDatabase.PostgreSql => postgres, _ => sqlite });
        }
    }
}

namespace AppAny.Quartz.EntityFrameworkCore.Migrations.SqlServer
{
    public static class QuartzSqlServerExtensions
    {
        public static QuartzModelBuilder UseSqlServer(this QuartzModelBuilder builder, string prefix = "QRTZ_", string schema = null)
            => builder.UseDatabase(QuartzDatabase.SqlServer, prefix, schema);
    }
}

namespace AppAny.Quartz.EntityFrameworkCore.Migrations.PostgreSQL
{
    public static class QuartzPostgreSqlExtensions
    {
        public static QuartzModelBuilder UsePostgreSql(this QuartzModelBuilder builder, string prefix = "qrtz_", string schema = null)
            => builder.UseDatabase(QuartzDatabase.PostgreSql, prefix, schema);
    }
}

namespace AppAny.Quartz.EntityFrameworkCore.Migrations.SQLite
{
    public static class QuartzSqliteExtensions
    {
        public static QuartzModelBuilder UseSqlite(this QuartzModelBuilder builder, string prefix = "QRTZ_")
            => builder.UseDatabase(QuartzDatabase.Sqlite, prefix);
    }
}
