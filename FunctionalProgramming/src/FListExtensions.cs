/*
 * Adds LINQ-like queries, transformations, folds and conversions for FList. Operations that build
 * a new list (Select, Where, Distinct, SelectMany, Choose, Replace, Remove, Take) recurse to the
 * end and cons results on the way back. They therefore keep the original order, use stack depth
 * proportional to the length, and mostly call the user function on the last element first. Scans
 * and folds such as ForEach, Any, All, Contains, Skip, Reverse and Aggregate walk the list from
 * the front in a loop.
 */
using System.Collections.Immutable;

namespace FunctionalProgramming;

/// <summary>
/// Вспомогательный класс с методами расширения для <see cref="FList{T}"/>
/// </summary>
public static class FListExtensions
{
    /// <summary>
    /// Выполняет проекцию значений типа <typeparamref name="TIn"/> в <typeparamref name="TOut"/> по
    /// указанному селектору <paramref name="selector"/> в каждом элементе <paramref name="list"/>
    /// </summary>
    /// <typeparam name="TIn">тип исходного значения</typeparam>
    /// <typeparam name="TOut">тип итогового значения</typeparam>
    /// <param name="list">исходный список типа <see cref="FList{T}"/></param>
    /// <param name="selector">правило преобразования значения</param>
    /// <returns>список итоговых значений типа <see cref="FList{T}"/></returns>
    public static FList<TOut> Select<TIn, TOut>(
        this FList<TIn> list,
        Func<TIn, TOut> selector
    ) => list.IsEmpty
            ? FList.Empty
            : list.Tail.Select(selector).Cons(selector(list._head));

    /// <summary>
    /// Формирует список значений <see cref="FList{T}"/>
    /// удовлетворяющих предикату <paramref name="predicate"/>
    /// </summary>
    /// <param name="list">исходный список <see cref="FList{T}"/></param>
    /// <param name="predicate">предикат выборки елемента</param>
    /// <returns>Новый список <see cref="FList{T}"/>,
    /// содержащий только элементы удовлетворяющие предикату
    /// <paramref name="predicate"/></returns>
    public static FList<T> Where<T>(this FList<T> list, Func<T, bool> predicate)
    {
        // An empty list is returned as the same instance, which is the shared empty node.
        if (list.IsEmpty) return list;

        // The tail is filtered before the predicate sees the head, so the predicate is called for
        // the last element first and for the head last.
        var innerWith = list.Tail.Where(predicate);
        return predicate(list._head)
            ? innerWith.Cons(list._head)
            : innerWith;
    }

    /// <summary>
    /// Выборка только уникальных значений из списка <paramref name="list"/>.
    /// Использует стандарт сравнения элементов <see cref="EqualityComparer{TSource}"/>
    /// </summary>
    /// <param name="list">исходный список колдекции <see cref="FList{T}"/></param>
    /// <returns>Новый список типа <see cref="FList{T}"/> содержащий
    /// только уникальные элементы исходного списка</returns>
    public static FList<T> Distinct<T>(this FList<T> list) =>
        list.Distinct(EqualityComparer<T>.Default);

    /// <summary>
    /// Выборка только уникальных значений из списка <paramref name="list"/>.
    /// Определение работы метода сравнения значений задается параметром <paramref name="comparer"/>
    /// </summary>
    /// <param name="list">исходный список колдекции <see cref="FList{T}"/></param>
    /// <param name="comparer">стратегия сравнения элементов</param>
    /// <returns>Новый список типа <see cref="FList{T}"/> содержащий
    /// только уникальные элементы исходного списка</returns>
    public static FList<T> Distinct<T>(this FList<T> list, IEqualityComparer<T> comparer)
    {
        if (list.IsEmpty) return FList<T>.Empty;

        // Deduplicating the tail first means a head is dropped when it appears later, so the last
        // occurrence of each value keeps its position: [1, 2, 1] gives [2, 1]. Each step scans the
        // result with Contains, so time grows with the square of the length.
        var tailDistinct = list.Tail.Distinct(comparer);
        return tailDistinct.Contains(list._head, comparer)
            ? tailDistinct
            : tailDistinct.Cons(list._head);
    }

    /// <summary>
    /// Спроектировать каждый элемент последовательности в FList&lt;T&gt; и объединяет результирующие элементы обоих FList в одну последовательность.
    /// </summary>
    /// <typeparam name="T">Тип элементов последовательности.</typeparam>
    /// <typeparam name="TR">Тип элементов последовательности, возвращаемой функцией selector.</typeparam>
    /// <param name="list">Исходный список FList&lt;T&gt;, объединение которого нужно выполнить.</param>
    /// <param name="selector">Функция, выполняющая проекцию элемента.</param>
    public static FList<TR> SelectMany<T, TR>(this FList<T> list, Func<T, FList<TR>> selector)
    {
        // The selected list for each element is placed in front of the already flattened rest. For
        // [1, 2] and x => [x, x * 10] the result is [1, 10, 2, 20]. The selector is called for the
        // last element first.
        return list.IsEmpty
            ? FList<TR>.Empty
            : list.Tail.SelectMany(selector).AddRangeFirst(selector(list._head));
    }

    /// <summary>
    /// Спроектируйте каждый элемент последовательности в FList&lt;T&gt;, объедините результирующие последовательности
    /// в одну последовательность и вызовите функцию результатов для каждого элемента в ней.
    /// </summary>
    /// <param name="collectionSelector">Функция, которая выполняет проецирование элемента для выделения дополнительной последовательности.</param>
    /// <param name="resultSelector">Функция выбора результата, которая будет вызываться для каждого элемента, содержащегося в каждой промежуточной последовательности.</param>
    /// <returns>
    /// Возвращает FList&lt;T&gt;, элементы которого определяются функцией селектора результатов.
    /// </returns>
    public static FList<TResult> SelectMany<TSource, TCollection, TResult>(
        this FList<TSource> fList,
        Func<TSource, FList<TCollection>> collectionSelector,
        Func<TSource, TCollection, TResult> resultSelector)
    {
        if (fList.IsEmpty)
            return FList<TResult>.Empty;

        // Here the head's collection is selected before the tail is processed, so
        // collectionSelector runs from the first element to the last. Each inner item is paired
        // with its source element through resultSelector.
        var result = collectionSelector(fList._head)
            .Select(item => resultSelector(fList._head, item));

        var tailResult = fList.Tail.SelectMany(collectionSelector, resultSelector);
        // AddRangeFirst puts the head's results before those of the tail, which keeps source
        // order.
        return tailResult.AddRangeFirst(result);
    }

    /// <summary>
    /// Возвращает количество элементов списка <paramref name="list"/>
    /// </summary>
    /// <param name="list">список <see cref="FList{T}"/> количество элементов которого необходимо проитать</param>
    /// <returns>количество элементов</returns>
    public static int Count<T>(this FList<T> list)
    {
        if (list.IsEmpty) return 0;

        var count = 0;
        // Counting walks every node, so each call takes time linear in the length.
        list.ForEach(_ => count++);
        return count;
    }

    /// <summary>
    /// Добавление элемента типа <typeparamref name="T"/> в текущий <see cref="Empty" />
    /// </summary>
    /// <param name="list">Пустой список</param>
    /// <param name="element">Значение добавляемого элемента</param>
    /// <typeparam name="T"> Тип элемента списка </typeparam>
    public static FList<T> Add<T>(this Empty list, T element) => FList<T>.Empty.Cons(element);

    /// <summary>
    /// Добавление элемента типа <typeparamref name="T"/> в текущий <see cref="FList{T}"/>
    /// </summary>
    /// <param name="list">Список, в начало которого необходимо добавить элемент</param>
    /// <param name="element">Значение добавляемого элемента</param>
    /// <typeparam name="T"> Тип элемента списка </typeparam>
    [Obsolete]
    public static FList<T> Add<T>(this FList<T> list, T element) => list.Cons(element);

    /// <summary>
    /// Добавляет в начало текущей коллекции все элементы коллекции <paramref name="other"/>
    /// </summary>
    /// <param name="list">Коллекция аргумент для расширения</param>
    /// <param name="other">Вторая коллекция элементы которой добавляются в начало коллекции <paramref name="list"/></param>
    [Obsolete]
    public static FList<T> AddRange<T>(this FList<T> list, FList<T> other)
    {
        // Gives the same result as AddRangeFirst: other followed by list, with list shared. When
        // list is empty, other is returned as is.
        if (other.IsEmpty) return list;
        if (!list.IsEmpty)
            return list.AddRange(other.Tail).Cons(other._head);

        return other;
    }

    /// <summary>
    /// Добавляет производные элементы из коллекции <paramref name="other"/> в начало текущей коллекции.
    /// Ковариантность - позволяет добавлять FList&lt;Derived&gt; в FList&lt;Base&gt;
    /// </summary>
    /// <typeparam name="TBase">Базовый тип элементов коллекции.</typeparam>
    /// <typeparam name="TDerived">Производный тип элементов добавляемой коллекции.</typeparam>
    /// <param name="list">Коллекция, к которой добавляются элементы.</param>
    /// <param name="other">Коллекция производных элементов, которые следует добавить в начало текущей коллекции.</param>
    /// <returns>Новая коллекция, содержащая элементы добавляемой коллекции в начале и текущей коллекции в конце.</returns>
    [Obsolete("см. AddRangeFirst<TDerived>(FList<TDerived> other) и AddRangeLast<TDerived>(FList<TDerived> other)")]
    public static FList<TBase> AddRangeCovariant<TBase, TDerived>(this FList<TBase> list, FList<TDerived> other)
        where TDerived : TBase
    {
        // Copies the nodes of other onto list by recursion; an empty other returns list unchanged.
        if (!other.IsEmpty)
            return list.AddRangeCovariant(other.Tail).Cons(other._head);

        return list;
    }

    /// <summary>
    /// Объединяет две последовательности.
    /// </summary>
    /// <typeparam name="T">Тип элементов входной последовательности.</typeparam>
    /// <param name="list">Первая объединяемая последовательность.</param>
    /// <param name="other">Вторая объединяемая последовательность.</param>
    /// <returns>Объединенная последовательность.</returns>
    public static FList<T> Concat<T>(this FList<T> list, FList<T> other) => list.AddRangeLast(other);

    /// <summary>
    /// Удаляет первое вхождение указанного значения из списка.
    /// </summary>
    /// <typeparam name="T">Тип элементов списка.</typeparam>
    /// <param name="list">Список, из которого нужно удалить элемент.</param>
    /// <param name="element">Элемент, который нужно удалить.</param>
    /// <returns>Новый список без первого вхождения указанного элемента.</returns>
    public static FList<T> Remove<T>(this FList<T> list, T element)
    {
        if (list.IsEmpty)
            return list;

        // Matching uses the static object.Equals, which calls the element's Equals override and
        // boxes value types. Only the first match is dropped, and the nodes after it are shared.
        if (Equals(list._head, element))
            return list.Tail;

        var updatedTail = list.Tail.Remove(element);
        // When no element matched, the tail comes back as the same instance, so the original list
        // is returned and no node is copied. Otherwise only the nodes before the removed one are
        // rebuilt.
        return ReferenceEquals(updatedTail, list.Tail)
            ? list
            : updatedTail.Cons(list._head);
    }

    /// <summary>
    /// Удаляет все элементы, удовлетворяющие указанному критерию.
    /// </summary>
    /// <typeparam name="T">Тип элементов списка.</typeparam>
    /// <param name="list">Список, из которого нужно удалить элементы.</param>
    /// <param name="predicate">Критерий для определения элементов, которые следует удалить.</param>
    /// <returns>Новый список без элементов, удовлетворяющих указанному критерию.</returns>
    public static FList<T> RemoveAll<T>(this FList<T> list, Func<T, bool> predicate) =>
        list.Where(item => !predicate(item));

    /// <summary>
    /// Заменяет элементы, удовлетворяющие указанному критерию, с помощью функции, обновляющей элементы.
    /// </summary>
    /// <typeparam name="T">Тип элементов списка.</typeparam>
    /// <param name="list">Исходный список, элементы которого следует заменить.</param>
    /// <param name="predicate">Критерий для определения элементов, которые следует заменить.</param>
    /// <param name="updater">Функция, обновляющая элементы, удовлетворяющие критерию.</param>
    /// <returns>Новый список с замененными элементами.</returns>
    public static FList<T> Replace<T>(this FList<T> list, Func<T, bool> predicate, Func<T, T> updater)
    {
        if (list.IsEmpty)
            return list;

        var headValue = list._head;
        // The tail is processed before the head, so predicate and updater run from the last
        // element to the first.
        var updatedTail = list.Tail.Replace(predicate, updater);
        var updatedHead = predicate(headValue) ? updater(headValue) : headValue;

        // A node is reused when its tail is the same instance and its head is unchanged by the
        // default comparer, so unchanged suffixes are shared. For example, [1, 2, 3] with x == 1
        // and x + 10 rebuilds only the first node, giving [11, 2, 3] over the original [2, 3].
        return ReferenceEquals(updatedTail, list.Tail)
            && EqualityComparer<T>.Default.Equals(updatedHead, headValue)
                ? list
                : updatedTail.Cons(updatedHead);
    }

    /// <summary>
    /// Ммутабельной версии списков;
    /// Подходит для хранения конечных данных (списки состояний, модели)
    /// </summary>
    /// <param name="list">
    /// Исходный список для преобразования
    /// </param>
    /// <typeparam name="T">
    /// Тип элементов списка
    /// </typeparam>
    /// <returns>
    /// Иммутабельное представление списка в виде <see cref="ImmutableArray{T}"/>
    /// </returns>
    public static ImmutableArray<T> ToImmutableArray<T>(this FList<T> list)
    {
        if (list.IsEmpty)
            return ImmutableArray<T>.Empty;

        // The list is counted first so that the builder's capacity equals the final length, which
        // MoveToImmutable requires. MoveToImmutable hands over the buffer without a copy, but the
        // list is walked twice.
        var builder = ImmutableArray.CreateBuilder<T>(list.Count());
        list.ForEach(builder.Add);
        return builder.MoveToImmutable();
    }

    public static FList<T> ToFList<T>(this IEnumerable<T> collection)
    {
        // Returns FList inputs directly before calling CreateRange, which also checks for them. A
        // null collection reaches CreateRange and throws ArgumentNullException.
        if (collection is FList<T> result) return result;

        return FList.CreateRange(collection);
    }

    /// <summary>
    /// Применяет действие для каждого элемента в списке
    /// </summary>
    /// <param name="fList">Список <see cref="FList{T}"/>/</param>
    /// <param name="func">Действие выполняемое для каждого элемента (Обработчик)</param>
    /// <typeparam name="T"> Тип элемента списка </typeparam>
    public static void ForEach<T>(this FList<T> fList, Action<T> func)
    {
        // Loops instead of recursing, so stack use stays constant for any length. Only the local
        // fList parameter is advanced; the caller's reference is left untouched.
        while (!fList.IsEmpty)
        {
            func(fList._head);
            fList = fList.Tail;
        }
    }

    /// <summary>
    /// Применяет действие для каждого элемента в списке
    /// </summary>
    /// <param name="fList">Список <see cref="FList{T}"/>/</param>
    /// <param name="func">Действие выполняемое для каждого элемента (Обработчик) принимающий индекс элемента</param>
    /// <typeparam name="T"> Тип элемента списка </typeparam>
    public static void ForEach<T>(this FList<T> fList, Action<T, int> func)
    {
        // The counter gives each element's zero-based position.
        var counter = 0;
        while (true)
        {
            if (fList.IsEmpty) break;
            func(fList._head, counter);
            fList = fList.Tail;
            counter++;
        }
    }

    /// <summary>
    /// Применяет асинхронное действие <paramref name="func"/> для каждого элемента в списке
    /// </summary>
    /// <param name="fList">Список <see cref="FList{T}"/>.<see cref="FList.Empty"/>/</param>
    /// <param name="func">Действие выполняемое для каждого элемента (Обработчик)</param>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    public static async Task ForEach<T>(this FList<T> fList, Func<T, Task> func)
    {
        while (!fList.IsEmpty)
        {
            // Each task is awaited before the next element is read, so calls run one at a time.
            // ConfigureAwait(false) lets continuations resume without the captured synchronization
            // context.
            await func(fList._head).ConfigureAwait(false);
            fList = fList.Tail;
        }
    }

    /// <summary>
    /// Применяет асинхронное действие <paramref name="func"/> для каждого элемента в списке
    /// </summary>
    /// <param name="fList">Список <see cref="FList{T}"/></param>
    /// <param name="func">Действие выполняемое для каждого элемента (Обработчик) принимающий индекс элемента</param>
    /// <typeparam name="T">Тип элемента списка </typeparam>
    public static async Task ForEach<T>(this FList<T> fList, Func<T, int, Task> func)
    {
        var counter = 0;
        while (true)
        {
            if (fList.IsEmpty) break;
            // Uses the same sequential pattern, passing the position as the second argument.
            await func(fList._head, counter).ConfigureAwait(false);
            fList = fList.Tail;
            counter++;
        }
    }

    /// <summary>
    /// Создает новый список (реверс), порядок элементов которого обратный исходному <paramref name="fList"/>
    /// </summary>
    /// <param name="fList">Исходный список <see cref="FList{T}"/></param>
    /// <typeparam name="T">Тип элемента списка </typeparam>
    /// <returns>Новый список элементы в котором идут в обратном порядке по отношению к исходному списку</returns>
    public static FList<T> Reverse<T>(this FList<T> fList)
    {
        var result = FList<T>.Empty;
        while (!fList.IsEmpty)
        {
            // Consing in reading order reverses that order: [1, 2, 3] becomes 1, then 2→1, then
            // 3→2→1. All nodes are new and the input is unchanged.
            result = result.Cons(fList._head);
            fList = fList.Tail;
        }

        return result;
    }

    /// <summary>
    /// Последовательно применяет функцию <paramref name="accumulator"/> к каждому элементу списка
    /// <paramref name="list"/>, возвращая <typeparamref name="TAccumulate"/>
    /// Подобие sum от элементов списка <paramref name="list"/>
    /// </summary>
    /// <typeparam name="TSource"> Тип элементов списка </typeparam>
    /// <typeparam name="TAccumulate"> Тип итогового аккумулятора </typeparam>
    /// <param name="list">Список <see cref="FList{T}"/>, элементы которого
    /// необходимо аккумулировать в один</param>
    /// <param name="seed">Начальное значение аккумулятора</param>
    /// <param name="accumulator">Функция, которая суммирует/преобразует
    /// результат аккумулятора и следующего элемента списка <paramref name="list"/>
    /// </param>
    public static TAccumulate Aggregate<TSource, TAccumulate>(
        this FList<TSource> list,
        TAccumulate seed,
        Func<TAccumulate, TSource, TAccumulate> accumulator)
    {
        ArgumentNullException.ThrowIfNull(accumulator);
        // The lambda captures seed and overwrites it for each element from first to last, so seed
        // holds the fold result when ForEach returns. For [1, 2, 3] with seed 0 and (a, x) => a +
        // x, it goes 1, 3, 6.
        list.ForEach(source => seed = accumulator(seed, source));
        return seed;
    }

    /// <summary>
    /// Последовательно применяет асинхронную функцию <paramref name="accumulator"/> к каждому элементу списка
    /// <paramref name="list"/>, возвращая <typeparamref name="TAccumulate"/>
    /// Подобие sum от элементов списка <paramref name="list"/>
    /// </summary>
    /// <typeparam name="TSource"> Тип элементов списка </typeparam>
    /// <typeparam name="TAccumulate"> Тип итогового аккумулятора </typeparam>
    /// <param name="list">Список <see cref="FList{T}"/>, элементы которого
    /// необходимо аккумулировать в один</param>
    /// <param name="seed">Начальное значение аккумулятора</param>
    /// <param name="accumulator">Асинхронная функция, которая суммирует/преобразует
    /// результат аккумулятора и следующего элемента списка <paramref name="list"/>
    /// </param>
    /// <returns>Итоговый аккумулятор</returns>
    public static async Task<TAccumulate> Aggregate<TSource, TAccumulate>(
        this FList<TSource> list,
        TAccumulate seed,
        Func<TAccumulate, TSource, Task<TAccumulate>> accumulator)
    {
        // Each accumulator call is awaited before the next element is visited, so the steps run in
        // order and each one sees the previous result.
        await list.ForEach(async source => seed = await accumulator(seed, source).ConfigureAwait(false))
            .ConfigureAwait(false);

        return seed;
    }

    /// <summary>
    /// Выполняет агрегацию/поэлементное преоборазование всех задач из <see cref="FList{T}"/>
    /// и последующее их объединение в один результирующий элемент
    /// Использовать только для тяжелых CPU задач, пример:
    /// тяжелые расчетные операции для чистых функций (криптография, аналитика и т.д)
    /// </summary>
    public static async Task<TAccumulate> AggregateParallel<TSource, TAccumulate>(
        this FList<TSource> list,
        TAccumulate seed,
        Func<TSource, Task<TAccumulate>> selector,
        Func<TAccumulate, TAccumulate, TAccumulate> reducer)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(reducer);

        var tasks = new List<Task<TAccumulate>>();
        // All selector tasks are started in list order before any is awaited. Work overlaps only
        // to the extent that each selector returns before it finishes.
        list.ForEach(item => tasks.Add(selector(item)));
        // WhenAll keeps the results in the order of the tasks. If any task fails, the await throws
        // and reducer is never called.
        var result = await Task.WhenAll(tasks).ConfigureAwait(false);
        // The reduction runs sequentially from seed over the results in list order through
        // Enumerable.Aggregate, as reducer(reducer(seed, r1), r2) and so on.
        return result.Aggregate(seed, reducer);
    }

    /// <summary>
    /// Выборка значений, удовлетворяющих условию <paramref name="chooser"/>
    /// </summary>
    /// <param name="list">Исходный список</param>
    /// <param name="chooser">Условие выборки</param>
    /// <typeparam name="TSource">Тип элементов исходного списка</typeparam>
    /// <typeparam name="TResult">Тип элементов итогового списка</typeparam>
    /// <returns>Список значений удовлетворяющих условию</returns>
    public static FList<TResult> Choose<TSource, TResult>(
        this FList<TSource> list,
        Func<TSource, Option<TResult>> chooser)
    {
        if (list.IsEmpty) return FList<TResult>.Empty;

        // The tail is chosen first, so chooser runs from the last element to the first. Match
        // conses the value of a chosen element and skips elements for which chooser gives no
        // value.
        var tail = list.Tail.Choose(chooser);
        return chooser(list._head).Match(
            value => tail.Cons(value),
            () => tail);
    }

    /// <summary>
    /// Применяет функцию предиката к каждому элементу списка и проверяет, возвращает ли какое-либо значение в последовательности значение true.
    /// </summary>
    /// <typeparam name="T"> Тип элемента списка </typeparam>
    /// <param name="fList">Список <see cref="FList{T}" /></param>
    /// <param name="predicate">Функция предиката, которой тестируется каждый элемент на предмет условия.</param>
    /// <returns>
    /// истинно, если любой элемент исходной последовательности проходит проверку в указанном <paramref name="predicate" />;
    /// в противном случае — false
    /// </returns>
    public static bool Any<T>(this FList<T> fList, Func<T, bool> predicate)
    {
        while (!fList.IsEmpty)
        {
            // Stops at the first match; an empty list gives false.
            if (predicate(fList._head)) return true;
            fList = fList.Tail;
        }

        return false;
    }

    /// <summary>
    /// Проверка предиката на все элементы списка
    /// </summary>
    /// <typeparam name="T"> Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="predicate">Предикат проверки списка</param>
    /// <returns><c>true</c> если все элементы проходят проверку предиката иначе - <c>false</c></returns>
    public static bool All<T>(this FList<T> list, Func<T, bool> predicate)
    {
        while (!list.IsEmpty)
        {
            // Stops at the first failure; an empty list gives true.
            if (!predicate(list._head))
                return false;

            list = list.Tail;
        }

        return true;
    }

    /// <summary>
    ///  Возвращает первый элемент последовательности.
    /// </summary>
    /// <typeparam name="T"> Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <returns>first элемент в последовательности.</returns>
    /// <exception cref="InvalidOperationException">Список пустой</exception>
    public static T First<T>(this FList<T> list)
    {
        // Goes through Head, so a non-empty list whose first value is null also throws
        // InvalidOperationException.
        if (!list.IsEmpty) return list.Head;

        throw new InvalidOperationException("List is empty");
    }

    /// <summary>
    ///  Возвращает первый элемент последовательности или значение по умолчанию, если таковой не найден.
    /// </summary>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <returns>Возвращает default(T), если список пуст, иначе - первый элемент из <see cref="FList{T}"/></returns>
    public static T? FirstOrDefault<T>(this FList<T> list) => list.IsEmpty ? default : list._head;

    /// <summary>
    ///  Возвращает первый элемент в последовательности, удовлетворяющий условию, указанному в <paramref name="predicate"/>,
    ///  или значение по умолчанию, если такого элемента не обнаружено.
    /// </summary>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="predicate">Предикат выборки элемента списка</param>
    /// <returns>Возвращает default(T), если последовательность пуста, или если в последовательности нет элемента,
    /// соответствующего условию, указанному в параметре <paramref name="predicate"/>, иначе - первый элемент в
    /// последовательности, соответствующий условию</returns>
    public static T? FirstOrDefault<T>(this FList<T> list, Func<T, bool> predicate)
    {
        while (!list.IsEmpty)
        {
            // Returns the stored head, which may itself be null or default, so a default result
            // alone does not show that nothing matched.
            if (predicate(list._head))
                return list._head;

            list = list.Tail;
        }

        return default;
    }

    /// <summary>
    ///  Возвращает последний элемент в последовательности.
    /// </summary>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <returns> значения <paramref name="list"/></returns>
    /// <exception cref="InvalidOperationException">список <paramref name="list"/> пуст.</exception>
    public static T Last<T>(this FList<T> list)
    {
        if (list.IsEmpty)
            throw new InvalidOperationException("List is empty");

        // Stops on the node whose tail is empty, which is the last node; the walk is linear.
        while (!list.Tail.IsEmpty)
        {
            list = list.Tail;
        }

        // Head is used here, so a null last value throws as well.
        return list.Head;
    }

    /// <summary>
    ///  Возвращает последний элемент последовательности или значение по умолчанию, если таковой не найден.
    /// </summary>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    public static T? LastOrDefault<T>(this FList<T> list)
    {
        if (list.IsEmpty)
            return default;

        while (!list.Tail.IsEmpty)
        {
            list = list.Tail;
        }

        return list._head;
    }

    /// <summary>
    /// Возвращает последний элемент последовательности, удовлетворяющий определенному условию,
    /// или значение по умолчанию, если таковой не найден.
    /// </summary>
    /// <typeparam name="T">Тип элемента списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="predicate">Предикат выборки элемента списка</param>
    /// <returns>Возвращает default(T), если последовательность пуста(null, 0 или false в зависимости от типа) или <paramref name="predicate"/> не удовлетворяет ни одному из элементов в последовательности,
    /// иначе - последний элемент в последовательности, удовлетворяющий условию</returns>
    public static T? LastOrDefault<T>(this FList<T> list, Func<T, bool> predicate)
    {
        var result = default(T);
        var hasResult = false;

        // Scans the whole list and overwrites result on every match, so the last match wins.
        while (!list.IsEmpty)
        {
            if (predicate(list._head))
            {
                result = list._head;
                hasResult = true;
            }

            list = list.Tail;
        }

        return hasResult ? result : default;
    }

    /// <summary>
    /// Определяетс содержи ли список <paramref name="list"/> значение <paramref name="value"/>,
    /// используя, EqualityComparer&lt;T&gt;.Default стандарт сравнения для элементов списка.
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="value"> Значение для поиска</param>
    /// <returns>true, если список source содержит элемент.</returns>
    public static bool Contains<T>(this FList<T> list, T value)
    {
        return list.Contains(value, EqualityComparer<T>.Default);
    }

    /// <summary>
    /// Определяет содержит ли список <paramref name="list"/> указанное значение,
    /// используя для сравнения элементов авторскую реализацию <paramref name="comparer"/>.
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="value"> Значение для поиска</param>
    /// <param name="comparer"> Реализация для сравнения значений</param>
    /// <returns>true, если список source содержит элемент.</returns>
    public static bool Contains<T>(this FList<T> list, T value, IEqualityComparer<T> comparer)
    {
        while (!list.IsEmpty)
        {
            // A linear scan that stops at the first element the comparer reports as equal.
            if (comparer.Equals(list._head, value)) return true;
            list = list.Tail;
        }

        return false;
    }

    /// <summary>
    /// Пропускает заданное количество элементов
    /// </summary>
    /// <typeparam name="T">тип содержимого списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="count">количество элементов для пропуска</param>
    /// <returns>неизменяемый измененный список, исключая первые N элементов</returns>
    public static FList<T> Skip<T>(this FList<T> list, int count)
    {
        // No node is copied; the result is the node reached after count steps, and it shares the
        // rest. A zero or negative count returns list, and a count beyond the length gives the
        // empty list.
        while (count > 0 && !list.IsEmpty)
        {
            list = list.Tail;
            count--;
        }

        return list;
    }

    /// <summary>
    /// Берет первые N элементов
    /// </summary>
    /// <typeparam name="T">тип содержимого списка</typeparam>
    /// <param name="list">Список <see cref="FList{T}" /></param>
    /// <param name="count">Количество элементов для извлечения</param>
    /// <returns>неизменяемый оригинальный список, ограниченный N количеством первых элементов</returns>
    public static FList<T> Take<T>(this FList<T> list, int count)
    {
        // A non-positive count or reaching the end stops the copy, so a count beyond the length
        // copies the whole list.
        if (list.IsEmpty || count <= 0)
            return FList<T>.Empty;

        // Copies the first count nodes by recursion and leaves the rest behind: Take of [1, 2, 3]
        // with 2 gives 1→2 as new nodes.
        return list.Tail.Take(count - 1).Cons(list._head);
    }
}
