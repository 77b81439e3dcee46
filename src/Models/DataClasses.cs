/*
 * Maps the chat database for LINQ to SQL: a DataContext whose connection comes from the
 * SayItConnectionString setting through whatever ADO.NET provider that setting names, plus one
 * attributed class for each of its six tables. Each table property calls GetTable, so a query on
 * it becomes SQL when enumerated and tracked changes are written on SubmitChanges. Keys marked
 * IsDbGenerated are read back from the database after an insert.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SayIt.Models
{
    public class DataClassesDataContext : DataContext
    {
        /// <summary>
        /// Static, so every context shares one mapping source and whatever model it derives from
        /// the attributes, rather than each instance building its own.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        public DataClassesDataContext() : base(OpenConnection(), mappingSource)
        {
        }

        private static DbConnection OpenConnection()
        {
            // A missing setting leaves this null, so the next line throws NullReferenceException;
            // a ProviderName with no registered factory makes GetFactory throw ArgumentException.
            var setting = ConfigurationManager.ConnectionStrings["SayItConnectionString"];
            var connection = DbProviderFactories.GetFactory(setting.ProviderName).CreateConnection();
            connection.ConnectionString = setting.ConnectionString;
            // Returned unopened: DataContext opens the connection when a query or SubmitChanges
            // needs it and closes it again afterwards.
            return connection;
        }

        public Table<User> Users
        {
            get { return GetTable<User>(); }
        }

        public Table<Friend> Friends
        {
            get { return GetTable<Friend>(); }
        }

        public Table<Message> Messages
        {
            get { return GetTable<Message>(); }
        }

        public Table<File> Files
        {
            get { return GetTable<File>(); }
        }

        public Table<PublicMessage> PublicMessages
        {
            get { return GetTable<PublicMessage>(); }
        }

        public Table<PublicFile> PublicFiles
        {
            get { return GetTable<PublicFile>(); }
        }
    }

    [Table(Name = "Users")]
    public class User
    {
        /// <summary>
        /// The database assigns Id on insert and LINQ to SQL copies it back after SubmitChanges, so
        /// a new User's Id stays 0 until then.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string First_Name { get; set; }

        [Column]
        public string Last_Name { get; set; }

        [Column]
        public string Email { get; set; }

        [Column]
        public string Password { get; set; }

        [Column]
        public DateTime Date_Of_Birth { get; set; }

        [Column]
        public string Gender { get; set; }

        [Column]
        public string Role { get; set; }

        /// <summary>
        /// Nullable, so a user with no recorded time loads with Seen as null.
        /// </summary>
        [Column]
        public DateTime? Seen { get; set; }
    }

    [Table(Name = "Friends")]
    public class Friend
    {
        /// <summary>
        /// Backing stores for the two associations; an EntityRef loads its User the first time the
        /// property is read while the context is alive.
        /// </summary>
        private EntityRef<User> _User;
        private EntityRef<User> _User1;

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int User_Id { get; set; }

        [Column]
        public int Friend_Id { get; set; }

        [Column]
        public string Status { get; set; }

        /// <summary>
        /// User follows User_Id and User1 follows Friend_Id, so one Friend row links two different
        /// Users through two foreign keys on the same table.
        /// </summary>
        [Association(Storage = "_User", ThisKey = "User_Id", OtherKey = "Id", IsForeignKey = true)]
        public User User
        {
            get { return _User.Entity; }
            set { _User.Entity = value; }
        }

        [Association(Storage = "_User1", ThisKey = "Friend_Id", OtherKey = "Id", IsForeignKey = true)]
        public User User1
        {
            get { return _User1.Entity; }
            set { _User1.Entity = value; }
        }
    }

    [Table(Name = "Messages")]
    public class Message
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int Sender_Id { get; set; }

        [Column]
        public int Receiver_Id { get; set; }

        /// <summary>
        /// The column is named Message, like the class, and C# forbids a member with its enclosing
        /// type's name, so the property is Message1 and Name maps it back.
        /// </summary>
        [Column(Name = "Message")]
        public string Message1 { get; set; }

        [Column]
        public DateTime Date_Time { get; set; }

        [Column]
        public string Status { get; set; }
    }

    [Table(Name = "Files")]
    public class File
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int Sender_Id { get; set; }

        [Column]
        public int Receiver_id { get; set; }

        [Column]
        public string File_Name { get; set; }

        [Column]
        public string File_Path { get; set; }

        [Column]
        public string File_Type { get; set; }

        [Column]
        public DateTime Date_Time { get; set; }
    }

    [Table(Name = "PublicMessages")]
    public class PublicMessage
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int User_Id { get; set; }

        [Column]
        public string Message { get; set; }

        [Column]
        public DateTime Data_Time { get; set; }
    }

    [Table(Name = "PublicFiles")]
    public class PublicFile
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int User_Id { get; set; }

        [Column]
        public string File_Name { get; set; }

        [Column]
        public string File_Path { get; set; }

        [Column]
        public string File_Type { get; set; }

        [Column]
        public DateTime Date_Time { get; set; }
    }
}
