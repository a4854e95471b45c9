// Stand-in for Azure.Provisioning: values that are either a literal or a Bicep expression, lists and dictionaries of them.
using System.Collections;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;

namespace Azure.Provisioning;

public abstract class BicepValue
{
    internal object? Literal { get; set; }
    internal BicepExpression? Expression { get; set; }
    internal bool HasLiteral { get; set; }

    public bool IsEmpty => !HasLiteral && Expression is null;

    /// <summary>The value as a Bicep expression: the expression itself, or the literal written as one.</summary>
    public BicepExpression Compile() => Expression ?? BicepWriter.ToExpression(Literal);

    public override string ToString() => Compile().ToString();

    public static implicit operator BicepValue(string value) => new BicepValue<string>(value);
    public static implicit operator BicepValue(BicepExpression expression) => new BicepValue<object>(expression);
}

public class BicepValue<T> : BicepValue
{
    public BicepValue() { }
    public BicepValue(T literal) { Literal = literal; HasLiteral = true; }
    public BicepValue(BicepExpression expression) { Expression = expression; }

    public T? Value => HasLiteral ? (T?)Literal : default;

    public static implicit operator BicepValue<T>(T literal) => new(literal);
    public static implicit operator BicepValue<T>(BicepExpression expression) => new(expression);
    public static implicit operator BicepValue<T>(ProvisioningParameter parameter) => new(new IdentifierExpression(parameter.BicepIdentifier));
    public static implicit operator BicepValue<T>(ProvisioningVariable variable) => new(new IdentifierExpression(variable.BicepIdentifier));
}

public class BicepList<T> : IList<BicepValue<T>>
{
    private readonly List<BicepValue<T>> _items = [];

    public BicepValue<T> this[int index] { get => _items[index]; set => _items[index] = value; }
    public int Count => _items.Count;
    public bool IsReadOnly => false;
    public void Add(BicepValue<T> item) => _items.Add(item);
    public void Add(T item) => _items.Add(new BicepValue<T>(item));
    public void Clear() => _items.Clear();
    public bool Contains(BicepValue<T> item) => _items.Contains(item);
    public void CopyTo(BicepValue<T>[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
    public IEnumerator<BicepValue<T>> GetEnumerator() => _items.GetEnumerator();
    public int IndexOf(BicepValue<T> item) => _items.IndexOf(item);
    public void Insert(int index, BicepValue<T> item) => _items.Insert(index, item);
    public bool Remove(BicepValue<T> item) => _items.Remove(item);
    public void RemoveAt(int index) => _items.RemoveAt(index);
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class BicepDictionary<T> : Dictionary<string, BicepValue<T>>
{
    public new BicepValue<T> this[string key] { get => base[key]; set => base[key] = value; }
}
