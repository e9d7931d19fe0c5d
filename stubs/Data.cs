/*
 * Stand-in for the back office's entities and its entity store. The store keeps every entity in
 * one JSON file, an array under each type's name, and is opened for the login of the session.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Data
{
    public class User
    {
        public string LoginName { get; set; }
        public bool IsAdministrator { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();

        public static string GetCurrentLogin()
        {
            return EntityManager.INSTANCE.Login;
        }
    }

    public class Role
    {
        public string Code { get; set; }
    }

    public class PaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Deleted { get; set; }
        [JsonProperty]
        bool Fiscal { get; set; }

        public bool IsFiscalType()
        {
            return Fiscal;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ProductCategory
    {
        public Guid Id { get; set; }
        public string NameLocal { get; set; }
        public bool Deleted { get; set; }

        public override string ToString()
        {
            return NameLocal;
        }
    }

    public class PluginSettings
    {
        public PluginSettings(Guid id, Guid pluginKey, string name, string rawValue)
        {
            Id = id;
            PluginKey = pluginKey;
            Name = name;
            RawValue = rawValue;
        }

        public Guid Id { get; }
        public Guid PluginKey { get; }
        public string Name { get; }
        public string RawValue { get; set; }
    }
}

namespace Resto.Framework.Data
{
    public class EntityManager
    {
        public static EntityManager INSTANCE;

        readonly string path;
        readonly JObject store;

        public EntityManager(string path, string login)
        {
            this.path = path;
            Login = login;
            store = JObject.Parse(File.ReadAllText(path));
        }

        internal string Login { get; }

        public List<T> GetAll<T>()
        {
            return (store[typeof(T).Name] as JArray)?.ToObject<List<T>>() ?? new List<T>();
        }

        /// <summary>Replaces the entity of the same id, or adds it, and writes the file.</summary>
        internal void Save<T>(T entity, Guid id)
        {
            if (!(store[typeof(T).Name] is JArray all))
                store[typeof(T).Name] = all = new JArray();
            all.Where(e => (Guid)e["Id"] == id).ToList().ForEach(e => e.Remove());
            all.Add(JObject.FromObject(entity));
            File.WriteAllText(path, store.ToString());
        }
    }

    public class ByValue<T>
    {
        public ByValue(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
