// Width and keyboard observers for NeoRibbon and NeoRibbonInRibbonGallery, and a focus check.

const widthObservers = new Map();
const keyboardListeners = new Map();

// Reports the element's width through SetMeasuredWidth(width) now and on every resize.
export function observeWidth(element, dotNetRef) {
    if (!element) return;
    unobserveWidth(element);
    const report = width => dotNetRef.invokeMethodAsync('SetMeasuredWidth', width).catch(() => { });
    const observer = new ResizeObserver(entries => {
        for (const entry of entries) report(entry.contentRect.width);
    });
    observer.observe(element);
    widthObservers.set(element, observer);
    report(element.getBoundingClientRect().width);
}

export function unobserveWidth(element) {
    widthObservers.get(element)?.disconnect();
    widthObservers.delete(element);
}

// True when the focus is inside the element, e.g. after a focusout that moved to one of its items.
export function containsFocus(element) {
    return !!element && element.contains(document.activeElement);
}

// Sends key presses made outside the element (whose own keydown handler sees the rest) to
// HandleGlobalRibbonKey(key, altKey), so Alt shows the key tips wherever the focus is.
export function observeKeyboard(element, dotNetRef) {
    if (!element) return;
    unobserveKeyboard(element);
    const listener = event => {
        if (element.contains(event.target)) return;
        dotNetRef.invokeMethodAsync('HandleGlobalRibbonKey', event.key, event.altKey).catch(() => { });
    };
    document.addEventListener('keydown', listener);
    keyboardListeners.set(element, listener);
}

export function unobserveKeyboard(element) {
    const listener = keyboardListeners.get(element);
    if (listener) document.removeEventListener('keydown', listener);
    keyboardListeners.delete(element);
}
