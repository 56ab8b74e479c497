/*
 * Implements a persistent singly linked list in which each node holds a head value and a reference
 * to its tail. All lists of one element type end at one shared empty node, which is created
 * lazily. Adding at the front allocates one node and shares the whole existing list, while adding
 * at the end or appending copies every node of the left-hand list. The FList factory builds lists
 * from spans, collection expressions or any sequence by consing from the last element to the
 * first, and the Empty marker converts implicitly into an empty list of any element type.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

/// <summary>
/// Фабрика для создания <see cref="FList{T}"/>
/// </summary>
public static class FList
{
    /// <summary>
    /// Пустой список <see cref="FList{T}"/>
    /// </summary>
    public static Empty Empty => Empty.Instance;

    /// <summary>
    /// Создание <see cref="FList{T}"/> из указанной коллекции <paramref name="values"/>
    /// </summary>
    /// <typeparam name="T"> Тип значений коллекции</typeparam>
    /// <param name="values"> Коллекция значений.
    /// Если коллекция уже является <see cref="FList{T}"/>, то возвращается неизмененная коллекция. </param>
    public static FList<T> CreateRange<T>(ReadOnlySpan<T> values)
    {
        if (values.Length == 0)
            return FList<T>.Empty;

        var list = FList<T>.Empty;

        // Consing prepends, so walking from the last index down keeps the original order. For [1,
        // 2, 3] the list grows as 3, then 2→3, then 1→2→3.
        for (var i = values.Length - 1; i >= 0; i--)
        {
            list = list.Cons(values[i]);
        }

        return list;
    }

    /// <summary>
    /// Создание <see cref="FList{T}"/> из указанной коллекции <paramref name="values"/>
    /// </summary>
    /// <typeparam name="T"> Тип значений коллекции</typeparam>
    /// <param name="values"> Коллекция значений.
    /// Если коллекция уже является <see cref="FList{T}"/>, то возвращается неизмененная коллекция. </param>
    public static FList<T> CreateRange<T>(IEnumerable<T> values)
    {
        ArgumentNullException.ThrowIfNull(values);

        // An FList is immutable, so it is returned as the same instance without copying.
        if (values is FList<T> fList)
            return fList;

        // Indexed collections are read back to front directly, with no intermediate buffer.
        if (values is IList<T> list)
        {
            var result = FList<T>.Empty;
            for (var i = list.Count - 1; i >= 0; i--)
                result = result.Cons(list[i]);

            return result;
        }

        if (values is IReadOnlyList<T> readOnlyList)
        {
            var result = FList<T>.Empty;
            for (var i = readOnlyList.Count - 1; i >= 0; i--)
                result = result.Cons(readOnlyList[i]);

            return result;
        }

        // Other sequences are enumerated once into a List so they can be walked back to front; a
        // lazy source therefore runs exactly once here.
        var buffer = values.ToList();
        var fallback = FList<T>.Empty;
        for (var i = buffer.Count - 1; i >= 0; i--)
            fallback = fallback.Cons(buffer[i]);

        return fallback;
    }
}

/// <summary>
/// Immutable (неизменяемый) тип данных односвязный список
/// </summary>
/// <typeparam name="T">Тип содержащихся значений<typeparamref name="T"/> </typeparam>
[CollectionBuilder(typeof(FList), "CreateRange")]
public sealed class FList<T> :
    IEquatable<FList<T>>,
    IEnumerable<T>
{
    /// <summary>
    /// Reference to the tail. The empty node keeps null here, and every non-empty node points to
    /// another node, ending at the shared empty instance.
    /// </summary>
    private readonly FList<T> _tail;
    /// <summary>
    /// The head value. It is internal and is read directly by the extension methods, which bypass
    /// the null check done by Head. On the empty node it is default.
    /// </summary>
    internal readonly T _head;
    /// <summary>
    /// Первый элемент <see cref="FList{T}"/>
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Исключение, если первый элемент <see cref="FList{T}"/> равен null
    /// </exception>
    public T Head
    {
        // Only the stored value is tested, not IsEmpty. A null head, or an empty list of a
        // reference or nullable type, throws; for a non-nullable value type the stored value is
        // returned as is.
        get
        {
            var value = _head;
            if (value is null)
                throw new InvalidOperationException("First element is null. Use SafeHead properties for safe access.");

            return value;
        }
    }

    /// <summary>
    /// Первый элемент <see cref="FList{T}"/>
    /// Гарантирует безопасный доступ, реализуя null-object pattern
    /// </summary>
    public Option<T> SafeHead => IsEmpty ? Prelude.None : _head;

    /// <summary>
    /// Следующий элемент <see cref="FList{T}"/>
    /// </summary>
    public FList<T> Tail => _tail;

    /// <summary>
    /// Признак пустого списка <see cref="FList{T}"/>
    /// </summary>
    public bool IsEmpty { get; }

    /// <summary>
    /// Элемент типа <see cref="FList{T}"/>
    /// </summary>
    /// <param name="head">Первый элемент <see cref="FList{T}"/></param>
    /// <param name="tail">Следующий элемент <see cref="FList{T}"/>
    /// </param>
    private FList(T head, FList<T> tail)
    {
        _head = head;
        // Any empty tail is replaced by the shared Empty instance, so every chain ends at the same
        // object and reference checks against Empty hold.
        _tail = tail.IsEmpty ? FList<T>.Empty : tail;
        IsEmpty = false;
    }

    /// <summary>
    /// Used only by the lazy Empty singleton. Its tail stays null, so code that walks a list must
    /// stop on IsEmpty and never read past the empty node.
    /// </summary>
    private FList()
    {
        IsEmpty = true;
        _head = default!;
        _tail = null!;
    }

    /// <summary>
    /// Добавление элемента типа <typeparamref name="T"/> в начало <see cref="FList{T}"/>
    /// </summary>
    /// <param name="head">Значение добавляемого элемента</param>
    /// <param name="tail">Существующий список <see cref="FList{T}"/>,
    /// в начало которого необходимо добавить элемент</param>
    internal static FList<T> Cons(T head, FList<T> tail) =>
        tail.IsEmpty ? new FList<T>(head, FList<T>.Empty) : new FList<T>(head, tail);

    /// <param name="element">Значение добавляемого элемента</param>
    /// <summary>
    /// Добавление элемента типа <typeparamref name="T"/> в текущий <see cref="FList{T}"/>
    /// </summary>
    internal FList<T> Cons(T element) => Cons(element, this);

    /// <summary>
    /// Добавляет элемент в начало списка (эквивалентно Cons(head, tail))
    /// </summary>
    public FList<T> AddFirst(T element) => Cons(element, this);

    /// <summary>
    /// Добавляет элемент в конец списка.
    /// </summary>
    /// <param name="value">Значение добавляемого элемента</param>
    /// <returns>Новый список с элементом в конце</returns>
    public FList<T> AddLast(T value)
    {
        // An empty list yields a single node. Otherwise every node is copied and the new value is
        // placed after the last one, which takes time and recursion depth proportional to the
        // length.
        return IsEmpty ? new(value, Empty) : PrependReversed(this);

        FList<T> PrependReversed(FList<T> list)
        {
            // The recursion descends to the end, puts value there, then rebuilds the nodes on the
            // way back. For [1, 2] with value 3 it yields 3, then 2→3, then 1→2→3.
            return list.IsEmpty ? new(value, Empty) : PrependReversed(list.Tail).Cons(list._head);
        }
    }

    /// <summary>
    /// Добавляет все элементы <paramref name="other"/> в начало
    /// текущей коллекции (эквивалентно other ++ current)
    /// </summary>
    /// <param name="other">коллекция элементов, которые будут добавлены в начало текущей коллекции</param>
    /// <returns>новая коллекция, содержащая все элементы родительской коллекции и всех добавляемых элементов</returns>
    public FList<T> AddRangeFirst(FList<T> other)
    {
        // The result is other followed by this; an empty other returns this unchanged.
        if (other.IsEmpty) return this;
        // Elements of other are consed back on as the recursion unwinds, so this is shared
        // unchanged at the end. With this [3] and other [1, 2] the result is [1, 2, 3]. When this
        // is empty, other itself is returned without copying.
        if (!IsEmpty) return AddRangeFirst(other.Tail).Cons(other._head);
        return other;
    }

    /// <summary>
    /// Добавляет элементы производного типа <typeparamref name="TDerived"/> в начало коллекции.
    /// Ковариантность - позволяет добавлять FList&lt;Derived&gt; в FList&lt;Base&gt;
    /// </summary>
    /// <typeparam name="TDerived">Производный тип элементов коллекции.</typeparam>
    /// <param name="other">Коллекция производных элементов, которые будут добавлены в начало текущей коллекции.</param>
    /// <returns>Новая коллекция, содержащая элементы добавляемой коллекции в начале и текущей коллекции в конце.</returns>
    public FList<T> AddRangeFirst<TDerived>(FList<TDerived> other) where TDerived : T
    {
        // Each TDerived head converts to T when it is consed. The current list is shared as the
        // tail, and the recursion depth equals the length of other.
        if (!other.IsEmpty)
            return AddRangeFirst(other.Tail)
                .Cons(other._head);

        return this;
    }

    /// <summary>
    /// Добавляет все элементы <paramref name="other"/> в конец
    /// текущей коллекции
    /// </summary>
    /// <param name="other">коллекция элементов, которые будут добавлены в конец текущей коллекции</param>
    /// <returns>новая коллекция, содержащая все элементы родительской коллекции и всех добавляемых элементов</returns>
    public FList<T> AddRangeLast(FList<T> other)
    {
        // The nodes of this are copied while other is shared as the tail of the result; appending
        // an empty list returns this unchanged.
        return other.IsEmpty ? this : AddTail(this, other);

        FList<T> AddTail(FList<T> node, FList<T> tail)
        {
            return node.IsEmpty
                ? tail
                : AddTail(node.Tail, tail).Cons(node._head);
        }
    }

    /// <summary>
    /// Добавляет все производные элементы из другой коллекции в конец текущей коллекции
    /// с сохранением порядка элементов.
    /// Ковариантность - позволяет добавлять производные элементы в коллекцию базового типа.
    /// </summary>
    /// <typeparam name="TDerived">Производный тип элементов добавляемой коллекции.</typeparam>
    /// <param name="other">Коллекция производных элементов, которые должны быть добавлены в конец текущей коллекции.</param>
    /// <returns>Новая коллекция, содержащая элементы текущей коллекции в начале и
    /// элементы добавляемой коллекции в конце.</returns>
    public FList<T> AddRangeLast<TDerived>(FList<TDerived> other) where TDerived : T
    {
        // Current nodes are copied by recursion. When the end is reached, other is converted
        // element by element through Select, so its nodes are copied too rather than shared.
        if (!IsEmpty)
            return Tail.AddRangeLast(other).Cons(_head);

        return other.Select(x => (T)x);
    }

    /// <summary>
    /// Ленивая инициализация экземпляра <see cref="FList{T}"/> представляющая пустое множество
    /// </summary>
    public static FList<T> Empty => _lazy.Value;

    /// <summary>
    /// Iterates with a loop instead of recursion, so long lists do not deepen the stack.
    /// Enumeration starts lazily on the first MoveNext.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        var current = this;
        while (!current.IsEmpty)
        {
            yield return current._head;
            current = current._tail;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(FList<T>? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Two empty lists are equal whatever their instances.
        if (IsEmpty && other.IsEmpty) return true;

        // Heads are compared with the default comparer and tails through the static object.Equals,
        // which calls this override again. Equality is therefore structural, walking both lists
        // until a difference or their ends.
        return EqualityComparer<T>.Default.Equals(_head, other._head)
               && Equals(_tail, other._tail);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => ReferenceEquals(this, obj) || obj is FList<T> other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(_head, _tail, IsEmpty);

    /// <summary>
    /// Two null operands are equal and one null operand gives false; otherwise Equals is called on
    /// the left operand.
    /// </summary>
    public static bool operator ==(FList<T> @this, FList<T> other) => @this is null ? other is null : @this.Equals(other);
    public static bool operator !=(FList<T> @this, FList<T> other) => !(@this == other);

    /// <summary>
    /// Lets FList.Empty, the Empty marker, be assigned to an FList of any element type, giving that
    /// type's shared empty list.
    /// </summary>
    public static implicit operator FList<T>(Empty _) => Empty;

    /// <inheritdoc />
    public override string ToString() => IsEmpty ? "Empty" : $"{nameof(Head)}={_head}";
    /// <summary>
    /// Lazy in its default thread-safe mode creates exactly one empty node per element type, which
    /// Cons, the constructor and equality rely on.
    /// </summary>
    private static readonly Lazy<FList<T>> _lazy = new(() => new());
}
