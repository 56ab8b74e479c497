/*
 * Implements an immutable AVL search tree ordered by IComparable. Each node stores a value, two
 * subtrees and its height, and every empty subtree points to one lazily created empty node of
 * height 0. Add and Remove descend by CompareTo, build new nodes only along the path they touch,
 * and rebalance each rebuilt node with single or double rotations so that subtree heights differ
 * by at most one. InOrder yields values in ascending order, and equality compares shape as well as
 * values.
 */
namespace FunctionalProgramming;
/// <summary>
/// Immutable (неизменяемый) тип данных AVL-дерево
/// </summary>
/// <typeparam name="T">Тип реализации интерфейса <see cref="IComparable{T}"/></typeparam>
internal sealed class FTree<T> : IEquatable<FTree<T>> where T : IComparable<T>
{
    private readonly FTree<T> _left;
    private readonly FTree<T> _right;
    private readonly T _value;
    /// <summary>
    /// Height of the subtree rooted here: 0 for the empty node and 1 for a leaf.
    /// </summary>
    private readonly int _height;
    /// <summary>
    /// Значение <typeparamref name="T"/> у текущего экземпляра <see cref="FTree{T}"/>
    /// </summary>
    public T Value => _value;

    /// <summary>
    /// Левый элемент <see cref="FTree{T}"/>
    /// </summary>
    public FTree<T> Left => _left;

    /// <summary>
    /// Правый элемент <see cref="FTree{T}"/>
    /// </summary>
    public FTree<T> Right => _right;

    /// <summary>
    /// Признак пустого дерева <see cref="FTree{T}"/>
    /// </summary>
    public bool IsEmpty { get; }

    /// <summary>
    /// Элемент дерева типа <typeparamref name="T"/>
    /// </summary>
    /// <param name="value">Значение которое нужно вставить в дерево</param>
    /// <param name="left">Левый элемент дерева</param>
    /// <param name="right">Правый элемент дерева</param>
    internal FTree(T value, FTree<T> left, FTree<T> right)
    {
        _value = value;
        // Empty children are normalized to the shared empty node.
        _left = left.IsEmpty ? FTree<T>.Empty : left;
        _right = right.IsEmpty ? FTree<T>.Empty : right;
        // Height is fixed at construction from the children, so rotations get correct heights
        // simply by building new nodes.
        _height = 1 + Math.Max(_left.Height, _right.Height);
        IsEmpty = false;
    }

    private FTree()
    {
        IsEmpty = true;
        _value = default!;
        _left = null!;
        _right = null!;
        _height = 0;
    }

    /// <summary>
    /// Ленивая инициализация экземпляра <see cref="FTree{T}"/> представляющая пустое дерево
    /// </summary>
    public static FTree<T> Empty => _empty.Value;
    /// <summary>
    /// Высота текущего дерева
    /// </summary>
    private int Height => _height;
    /// <summary>
    /// A positive value means the node is left-heavy; Rebalance acts when the value leaves the
    /// range -1 to 1.
    /// </summary>
    private int Balance => Left.Height - Right.Height;

    /// <summary>
    /// Добавление значения <typeparamref name="T"/> в дерево
    /// </summary>
    /// <param name="value">Значение для вставки</param>
    /// <returns>Новый экземпляр <see cref="FTree{T}"/>  в который добавленно переданное значение</returns>
    public FTree<T> Add(T value)
    {
        if (IsEmpty)
            return new FTree<T>(value, Empty, Empty);

        var cmp = value.CompareTo(Value);
        var newLeft = Left;
        var newRight = Right;

        // Smaller values go left and larger values go right. A value that compares equal is a
        // duplicate, and the unchanged tree is returned without allocating.
        if (cmp < 0) newLeft = Left.Add(value);
        else if (cmp > 0) newRight = Right.Add(value);
        else return this; // Дубликат

        var tree = new FTree<T>(Value, newLeft, newRight);
        // Only nodes on the insertion path are rebuilt, and each one is rebalanced on the way back
        // up.
        return tree.Rebalance();
    }

    private FTree<T> Rebalance()
    {
        if (Balance > 1)
        {
            // A left child that leans right needs a double rotation. Inserting 3, 1, 2 leaves 1
            // with right child 2 under 3, and RotateLeftRight makes 2 the root with 1 and 3 as its
            // children. Inserting 3, 2, 1 takes RotateRight and gives the same shape.
            if (Left.Balance < 0)
                return RotateLeftRight();
            return RotateRight();
        }

        if (Balance < -1)
        {
            // This is the mirror case for a right-heavy node. Inserting 1, 3, 2 goes through
            // RotateRightLeft and 1, 2, 3 through RotateLeft, each giving root 2.
            if (Right.Balance > 0)
                return RotateRightLeft();
            return RotateLeft();
        }

        return this;
    }

    /// <summary>
    /// The left child becomes the root, and this node takes the left child's right subtree as its
    /// new left, which preserves the in-order sequence.
    /// </summary>
    private FTree<T> RotateRight() =>
        new(Left.Value, Left.Left, new FTree<T>(Value, Left.Right, Right));

    private FTree<T> RotateLeft() =>
        new(Right.Value, new FTree<T>(Value, Left, Right.Left), Right.Right);

    private FTree<T> RotateLeftRight() =>
        new(Left.Right.Value,
            new FTree<T>(Left.Value, Left.Left, Left.Right.Left),
            new FTree<T>(Value, Left.Right.Right, Right));

    private FTree<T> RotateRightLeft() =>
        new(Right.Left.Value,
            new FTree<T>(Value, Left, Right.Left.Left),
            new FTree<T>(Right.Value, Right.Left.Right, Right.Right));
    /// <summary>
    /// Удалить указанное значение из дерева
    /// </summary>
    /// <param name="value">Значение для удаления</param>
    /// <returns>Новый экземпляр <see cref="FTree{T}"/> если переданное значение успешно удалено, иначе текущий экземпляр</returns>
    public FTree<T> Remove(T value)
    {
        if (IsEmpty)
            return this;

        var cmp = value.CompareTo(Value);
        var newLeft = Left;
        var newRight = Right;

        if (cmp < 0) newLeft = Left.Remove(value);
        else if (cmp > 0) newRight = Right.Remove(value);
        else
        {
            // With at most one child, the node is replaced by that child directly.
            if (Left.IsEmpty)
                return Right;

            if (Right.IsEmpty)
                return Left;

            // With two children, the node's value is replaced by its in-order successor, the
            // smallest value of the right subtree, which is then removed from that subtree.
            var min = Right.FindMin();
            newRight = Right.Remove(min);
            return new FTree<T>(min, Left, newRight).Rebalance();
        }

        // The search path is rebuilt even when the value is absent, so in that case the result is
        // a new but equal tree.
        return new FTree<T>(Value, newLeft, newRight).Rebalance();
    }

    /// <summary>
    /// Follows left links to the leftmost node; it is called only on a non-empty subtree.
    /// </summary>
    private T FindMin() => !Left.IsEmpty ? Left.FindMin() : Value;
    /// <summary>
    /// Обойти дерево в порядке симметричного обхода (in-order)
    /// </summary>
    /// <returns>Коллекция узлов в порядке симметричного обхода</returns>
    public IEnumerable<T> InOrder()
    {
        // Nested iterators yield the left subtree, then the node, then the right subtree, so
        // values come in ascending CompareTo order. Each value passes through one iterator per
        // level above it.
        if (IsEmpty) yield break;
        foreach (var x in Left.InOrder())
            yield return x;

        yield return Value;
        foreach (var x in Right.InOrder())
            yield return x;
    }

    public bool Equals(FTree<T>? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        if (IsEmpty && other.IsEmpty) return true;
        if (IsEmpty || other.IsEmpty) return false;

        // Trees are equal only when both shape and values match, so the same set inserted in a
        // different order can compare as unequal.
        return EqualityComparer<T>.Default.Equals(Value, other.Value)
               && Left.Equals(other.Left)
               && Right.Equals(other.Right);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => ReferenceEquals(this, obj) || obj is FTree<T> other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Value, _left, _right, IsEmpty);

    /// <summary>
    /// The left operand must be non-null, since Equals is called on it.
    /// </summary>
    public static bool operator ==(FTree<T> a, FTree<T> b) => a.Equals(b);
    public static bool operator !=(FTree<T> a, FTree<T> b) => !(a == b);

    /// <inheritdoc />
    public override string ToString() => IsEmpty ? "Empty" : $"{nameof(Value)}={Value}";
    private static readonly Lazy<FTree<T>> _empty = new(() => new());
}
