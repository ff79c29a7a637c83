/*
 * Fixed-capacity ring buffer that keeps elements in logical order, oldest first. Slots fill from
 * zero. Once the buffer is full, Add overwrites the oldest slot and advances firstElementPosition,
 * and the indexer and enumerator translate logical positions through that offset. Resize lays the
 * logical order out again from slot zero. Each change raises PropertyChanged with the name
 * "CircularBuffer" unless IsPropertyChangedNotificationDisabled is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Framework;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

public class CircularBuffer<T> : IEnumerable<T>, SuspendableNotifyPropertyChanged
{
    protected T[] array;

    /// <summary>
    /// Slot holding the oldest element. It stays zero until Add wraps a full buffer, and Resize and
    /// Clear reset it to zero.
    /// </summary>
    private int firstElementPosition;

    public CircularBuffer(int size)
    {
        array = new T[size];
        Size = size;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Count of filled elements, never above the array length.
    /// </summary>
    public int Length { get; private set; }

    /// <summary>
    /// Capacity last given to the constructor or Resize, and zero after a Resize to zero or less.
    /// </summary>
    public int Size { get; private set; }

    public bool IsPropertyChangedNotificationDisabled { get; set; }

    public T this[int index]
    {
        get
        {
            // Example: capacity 3 filled with a, b, c and then Add d gives array [d, b, c] with
            // start 1. Index 0 reads slot 1 (b), and index 2 reads slot 2 - 2 = 0 (d).
            var difference = array.Length - firstElementPosition;
            if (index < difference)
            {
                return array[index + firstElementPosition];
            }
            else
            {
                return array[index - difference];
            }
        }

        set
        {
            // Only filled positions can be written; an index at or past Length throws
            // ArgumentException.
            if (index < Length)
            {
                var difference = array.Length - firstElementPosition;
                array[index < difference ? index + firstElementPosition : index - difference] = value;

                if (!IsPropertyChangedNotificationDisabled)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
                }
            }
            else
            {
                throw new ArgumentException("Index out of bounds");
            }
        }
    }

    public void Add(T element)
    {
        // A zero capacity, as after Resize to zero or less, silently ignores the element.
        if (array.Length == 0)
        {
            return;
        }

        if (Length < array.Length)
        {
            array[Length] = element;
            Length++;
        }
        else
        {
            // Full buffer: the new element replaces the oldest, and the start moves on to the next
            // oldest, wrapping to slot zero after the last slot.
            array[firstElementPosition] = element;
            firstElementPosition++;

            if (firstElementPosition == Length)
            {
                firstElementPosition = 0;
            }
        }

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }

    /// <summary>
    /// Appends while there is room. When full, it drops slot zero by shifting the rest down and
    /// writes at the end. Slot zero holds the oldest element while firstElementPosition is zero, as
    /// it stays when only this method fills the buffer.
    /// </summary>
    public void AddToLastPosition(T element)
    {
        if (array.Length == 0)
        {
            return;
        }

        if (Length < array.Length)
        {
            array[Length] = element;
            Length++;
        }
        else
        {
            // shift items up the array
            Array.Copy(array, 1, array, 0, Length - 1);
            array[Length - 1] = element;
        }

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }

    /// <summary>
    /// Zero or less empties the buffer. Otherwise IncreaseSize or DecreaseSize rebuilds the array,
    /// and each of them also raises PropertyChanged, so a changed capacity gives two notifications.
    /// </summary>
    public void Resize(int size)
    {
        if (size <= 0)
        {
            array = Array.Empty<T>();
            firstElementPosition = 0;
            Length = 0;
            size = 0;
        }

        Size = size;

        if (size < array.Length)
        {
            DecreaseSize(size);
        }
        else if (size > array.Length)
        {
            IncreaseSize(size);
        }

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }

    public void Clear()
    {
        // Resetting every slot to its default also drops references to the removed elements.
        Array.Clear(array, 0, array.Length);

        firstElementPosition = 0;
        Length = 0;

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }

    /// <summary>
    /// Walks from firstElementPosition up to Length, then the slots before it. While the buffer is
    /// not full the start is zero, so the second loop does nothing.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        for (var i = firstElementPosition; i < Length; i++)
        {
            yield return array[i];
        }

        for (var i = 0; i < firstElementPosition; i++)
        {
            yield return array[i];
        }
    }

    public Collection<T> ToList()
    {
        return new Collection<T>(ToArray());
    }

    public T[] ToArray()
    {
        if (array != null)
        {
            // A copy of the filled elements in logical order, oldest first.
            return Enumerable.ToArray(this);
        }
        else
        {
            return new T[Length];
        }
    }

    /// <summary>
    /// Newest element, read through the logical indexer, or default when the buffer is empty.
    /// </summary>
    public T? GetLast()
    {
        if (array != null && Length > 0)
        {
            return this[Length - 1];
        }

        return default;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Example: [d, b, c] with start 1 grown to 5 copies b, c and then d, giving [b, c, d, _, _].
    /// The start becomes zero and Length stays 3.
    /// </summary>
    private void IncreaseSize(int size)
    {
        var arrayAux = new T[size];

        // copy first part (to the end of the old array)
        var numberOfElementsToCopy = Length - firstElementPosition;
        var numberOfRemainingElementsToCopy = Length - numberOfElementsToCopy;

        Array.Copy(array, firstElementPosition, arrayAux, 0, numberOfElementsToCopy);

        if (numberOfRemainingElementsToCopy > 0)
        {
            // copy second part (at the beginning of the old array)
            Array.Copy(array, 0, arrayAux, numberOfElementsToCopy, numberOfRemainingElementsToCopy);
        }

        array = arrayAux;
        firstElementPosition = 0;

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }

    /// <summary>
    /// Keeps the first size elements in logical order, which are the oldest. From [d, b, c] with
    /// start 1, shrinking to 2 keeps b and c and drops d, and Length becomes 2.
    /// </summary>
    private void DecreaseSize(int size)
    {
        var arrayAux = new T[size];

        // copy first part (to the end of the old array)
        var numberOfElementsToCopy = Math.Min(size, array.Length - firstElementPosition);
        var numberOfRemainingElementsToCopy = size - numberOfElementsToCopy;

        Array.Copy(array, firstElementPosition, arrayAux, 0, numberOfElementsToCopy);

        if (numberOfRemainingElementsToCopy > 0)
        {
            // copy second part (at the beginning of the old array)
            Array.Copy(array, 0, arrayAux, numberOfElementsToCopy, numberOfRemainingElementsToCopy);
        }

        array = arrayAux;
        firstElementPosition = 0;
        Length = Math.Min(size, Length);

        if (!IsPropertyChangedNotificationDisabled)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CircularBuffer<T>)));
        }
    }
}
