/*
 * Keeps a typed copy of a JSON file's contents in memory and raises PropertyChanged when that copy
 * is replaced. The constructor reads the file at once, so a missing or malformed file fails
 * construction. WriteTo writes the file and then re-reads it, so CurrentValue holds what was
 * actually written and listeners are notified. WriteToWithoutNotification only writes, leaving
 * CurrentValue unchanged until a later read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace Gallerel.Agent.Core.Services
{
    public class SettingsService<T> : ISettingsService<T>, INotifyPropertyChanged
    {
        private T _currentValue;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged<K>(Expression<Func<K>> selectorExpression)
        {
            if (selectorExpression == null)
            {
                throw new ArgumentNullException("selectorExpression");
            }
            // Takes the member name from the lambda, so () => this.CurrentValue raises
            // "CurrentValue"; a lambda whose body is not a member access throws.
            MemberExpression body = selectorExpression.Body as MemberExpression;

            if (body == null)
            {
                throw new ArgumentException("The body must be a member expression");
            }

            this.OnPropertyChanged(body.Member.Name);
        }

        protected bool SetField<K>(ref K field, K value, Expression<Func<K>> selectorExpression)
        {
            // When the values are equal under the default comparer, no event is raised and the
            // caller gets false.
            if (EqualityComparer<K>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(selectorExpression);

            return true;
        }

        public T CurrentValue { get => _currentValue; internal set => SetField(ref _currentValue, value, () => this.CurrentValue); }

        private string _filePath = "";

        public SettingsService(string settingsFile)
        {
            _filePath = settingsFile;
            Read();
        }

        private void Read()
        {
            var json = File.ReadAllText(_filePath);

            var record = JsonConvert.DeserializeObject<T>(json);

            // Assigns through the property rather than the field so that subscribers are notified.
            CurrentValue = record;
        }

        public void WriteTo(T settingsModel)
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(settingsModel));

            this.Read();
        }

        public void WriteToWithoutNotification(T settingsModel)
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(settingsModel));
        }
    }
}
