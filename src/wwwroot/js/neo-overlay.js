// SolleVo.UiKit.Blazor: focus traps for overlays, drawers and drawer stacks, keyboard helpers for
// lists, navs and tabs, interaction guards, and placement of the select and date-picker popups.

const FOCUSABLE = [
    'a[href]', 'area[href]', 'button:not([disabled])', 'input:not([disabled]):not([type="hidden"])',
    'select:not([disabled])', 'textarea:not([disabled])', 'iframe', '[contenteditable=""]',
    '[contenteditable="true"]', '[tabindex]:not([tabindex="-1"])',
    'fluent-button:not([disabled])', 'fluent-text-field:not([disabled])', 'fluent-select:not([disabled])'
].join(',');

// ---------- Focus traps ----------

/** Open traps, innermost last; only the last one holds focus. */
const traps = [];
/** Focus origin captured before a drawer-stack push: drawerId -> element or selector. */
const pushOrigins = new Map();

function focusablesIn(container) {
    return Array.from(container.querySelectorAll(FOCUSABLE)).filter(el =>
        !el.closest('[inert]') && el.getClientRects().length > 0);
}

function focusElement(el) {
    if (!el || !el.isConnected) return false;
    el.focus({ preventScroll: false });
    return document.activeElement === el || el.contains(document.activeElement);
}

function focusInitial(container, initialFocusSelector) {
    const preferred = initialFocusSelector ? container.querySelector(initialFocusSelector) : null;
    if (preferred && focusElement(preferred)) return;
    const first = focusablesIn(container)[0];
    if (first && focusElement(first)) return;
    container.focus();
}

function topTrap() {
    return traps.length ? traps[traps.length - 1] : null;
}

function onTrapKeyDown(event) {
    const trap = topTrap();
    if (!trap || event.key !== 'Tab' || !trap.container.isConnected) return;
    const items = focusablesIn(trap.container);
    if (items.length === 0) {
        event.preventDefault();
        trap.container.focus();
        return;
    }
    const first = items[0];
    const last = items[items.length - 1];
    const active = document.activeElement;
    const inside = trap.container.contains(active);
    if (event.shiftKey && (active === first || !inside)) {
        event.preventDefault();
        last.focus();
    } else if (!event.shiftKey && (active === last || !inside)) {
        event.preventDefault();
        first.focus();
    }
}

function onTrapFocusIn(event) {
    const trap = topTrap();
    if (!trap || !trap.container.isConnected) return;
    if (!trap.container.contains(event.target)) {
        focusInitial(trap.container, trap.initialFocusSelector);
    }
}

function updateListeners() {
    document.removeEventListener('keydown', onTrapKeyDown, true);
    document.removeEventListener('focusin', onTrapFocusIn, true);
    if (traps.length) {
        document.addEventListener('keydown', onTrapKeyDown, true);
        document.addEventListener('focusin', onTrapFocusIn, true);
    }
}

function release(trap, restoreFocus) {
    const index = traps.indexOf(trap);
    if (index >= 0) traps.splice(index, 1);
    updateListeners();
    if (restoreFocus !== false && trap.opener && trap.opener.isConnected) {
        trap.opener.focus();
    }
}

/**
 * Traps Tab inside container, moves focus to initialFocusSelector (or the first focusable, or the
 * container) and remembers the element that had focus, to give it back on deactivate.
 */
export function activate(container, initialFocusSelector, restoreFocus) {
    if (!container) return;
    const existing = traps.find(t => t.container === container);
    if (existing) release(existing, false);
    const active = document.activeElement;
    const opener = existing ? existing.opener
        : active && active !== document.body && !container.contains(active) ? active : null;
    traps.push({ container, initialFocusSelector: initialFocusSelector || null, opener, restoreFocus, previous: [] });
    updateListeners();
    focusInitial(container, initialFocusSelector);
}

function lastGone() {
    return [...traps].reverse().find(t => !t.container.isConnected) || null;
}

/**
 * Releases the trap of container and gives focus back to its opener. A null container (already
 * removed from the page) releases the innermost trap whose container is gone.
 */
export function deactivate(container, restoreFocus) {
    const trap = container ? traps.find(t => t.container === container) : lastGone();
    if (trap) release(trap, restoreFocus ?? trap.restoreFocus);
}

/** Remembers what had focus (or restoreFocusSelector) before drawerId was pushed. */
export function capturePushOrigin(drawerId, restoreFocusSelector) {
    if (!drawerId) return;
    pushOrigins.set(drawerId, restoreFocusSelector || document.activeElement);
}

/**
 * Hands the trap from oldContainer to newContainer, keeping the first opener. After a push the
 * old container is remembered; after a pop (the new one is null or gone: it may not have been
 * captured again) a trap whose container is gone goes back to the last remembered container
 * still on the page. Repeated calls for the same move change nothing. When a
 * drawer was popped (restoreFocusDrawerId), focus goes back to the element that opened it.
 */
export function replace(oldContainer, newContainer, restoreFocusDrawerId) {
    const trap = (oldContainer && traps.find(t => t.container === oldContainer))
        || (newContainer && traps.find(t => t.container === newContainer))
        || lastGone()
        || topTrap();
    const origin = restoreFocusDrawerId ? pushOrigins.get(restoreFocusDrawerId) : null;
    if (restoreFocusDrawerId) pushOrigins.delete(restoreFocusDrawerId);
    if (!trap) {
        if (newContainer) activate(newContainer);
        return;
    }

    const target = newContainer && newContainer.isConnected ? newContainer
        : trap.container.isConnected ? trap.container
        : trap.previous.filter(c => c.isConnected).pop();
    if (!target) return;
    if (trap.container !== target) {
        if (trap.container.isConnected) trap.previous.push(trap.container);
        trap.previous = trap.previous.filter(c => c.isConnected && c !== target);
        trap.container = target;
        trap.initialFocusSelector = null;
    }
    updateListeners();

    const originElement = typeof origin === 'string' ? document.querySelector(origin) : origin;
    if (originElement && target.contains(originElement) && focusElement(originElement)) return;
    if (!target.contains(document.activeElement)) focusInitial(target, null);
}

// ---------- Keyboard helpers ----------

const handledKeys = new WeakMap();

function onHandledKeyDown(event) {
    const keys = handledKeys.get(event.currentTarget);
    if (keys && (keys.includes(event.key) || (event.altKey && keys.includes('Alt+' + event.key)))) event.preventDefault();
}

/**
 * Prevents the browser default (scrolling, activation) for keys the component handles itself. A key
 * named with an "Alt+" prefix is blocked only when pressed with Alt.
 */
export function setHandledKeyboardDefaults(element, keys) {
    if (!element) return;
    if (!handledKeys.has(element)) element.addEventListener('keydown', onHandledKeyDown);
    handledKeys.set(element, Array.isArray(keys) ? keys : []);
}

export function removeHandledKeyboardDefaults(element) {
    if (!element || !handledKeys.has(element)) return;
    element.removeEventListener('keydown', onHandledKeyDown);
    handledKeys.delete(element);
}

/** Scrolls the option with id optionId into view inside the list. */
export function scrollActiveOptionIntoView(list, optionId) {
    if (!list || !optionId) return;
    const option = list.querySelector('#' + CSS.escape(optionId));
    option?.scrollIntoView({ block: 'nearest' });
}

/** Focuses the item with data-nav-key = key (or the first focusable inside it). */
export function focusNavigationItem(root, key) {
    if (!root || key == null) return;
    const item = root.querySelector('[data-nav-key="' + CSS.escape(String(key)) + '"]');
    if (!item) return;
    if (!focusElement(item)) {
        focusablesIn(item)[0]?.focus();
    }
}

/** Focuses the tab with id tabId inside the tab list. */
export function focusFormTab(tabList, tabId) {
    if (!tabList || !tabId) return;
    tabList.querySelector('#' + CSS.escape(tabId))?.focus();
}

// ---------- Interaction guard ----------

const GUARDED_EVENTS = [
    'pointerdown', 'mousedown', 'click', 'dblclick', 'contextmenu', 'touchstart',
    'keydown', 'keypress', 'beforeinput', 'input', 'paste', 'cut', 'drop', 'dragover', 'dragstart'
];
const guards = new WeakMap();

function blockEvent(event) {
    event.preventDefault();
    event.stopPropagation();
}

/** Blocks pointer, key, input, paste and drop events inside element. */
export function setInteractionGuard(element) {
    if (!element || guards.has(element)) return;
    for (const type of GUARDED_EVENTS) element.addEventListener(type, blockEvent, true);
    guards.set(element, true);
}

export function removeInteractionGuard(element) {
    if (!element || !guards.has(element)) return;
    for (const type of GUARDED_EVENTS) element.removeEventListener(type, blockEvent, true);
    guards.delete(element);
}

// ---------- Popups (select, date picker) ----------

/**
 * Places popup as a fixed layer under (or above, when there is no room below) anchor, so a
 * scrolling or clipping ancestor cannot cut it off.
 */
function placeFixed(popup, anchor, width) {
    const rect = anchor.getBoundingClientRect();
    popup.style.position = 'fixed';
    popup.style.zIndex = '1000';
    if (width) popup.style.width = width;
    popup.style.left = Math.max(0, Math.min(rect.left, window.innerWidth - popup.offsetWidth)) + 'px';
    const height = popup.offsetHeight;
    const below = window.innerHeight - rect.bottom;
    const top = below < height && rect.top > below ? Math.max(0, rect.top - height) : rect.bottom;
    popup.style.top = top + 'px';
    popup.style.bottom = 'auto';
    popup.style.transform = 'none';
}

function clearPlacement(popup) {
    for (const name of ['position', 'zIndex', 'left', 'top', 'bottom', 'width', 'transform']) {
        popup.style[name] = '';
    }
}

const popupStates = new WeakMap();

function watch(host, update, attributeFilter) {
    const state = { update, observer: new MutationObserver(() => update()), onMove: () => update() };
    state.observer.observe(host, attributeFilter
        ? { subtree: true, childList: true, attributes: true, attributeFilter }
        : { subtree: true, childList: true });
    window.addEventListener('scroll', state.onMove, true);
    window.addEventListener('resize', state.onMove);
    popupStates.set(host, state);
    return state;
}

function unwatch(host) {
    const state = popupStates.get(host);
    if (!state) return null;
    state.observer.disconnect();
    window.removeEventListener('scroll', state.onMove, true);
    window.removeEventListener('resize', state.onMove);
    popupStates.delete(host);
    return state;
}

function selectParts(host) {
    const select = host.querySelector('fluent-select');
    const listbox = select?.shadowRoot?.querySelector('.listbox, [part~="listbox"]');
    const control = select?.shadowRoot?.querySelector('.control, [part~="control"]') || select;
    return { select, listbox, control };
}

/** Keeps the listbox of the select inside host placed next to its control while it is open. */
export function observeSelectPopup(host) {
    if (!host) return;
    unwatch(host);
    watch(host, () => {
        const { select, listbox, control } = selectParts(host);
        if (!listbox) return;
        if (select.hasAttribute('open')) {
            const width = getComputedStyle(host).getPropertyValue('--neo-popup-width').trim()
                || control.getBoundingClientRect().width + 'px';
            placeFixed(listbox, control, width);
        } else {
            clearPlacement(listbox);
        }
    }, ['open']).update();
}

export function disposeSelectPopup(host) {
    if (!host) return;
    unwatch(host);
    const { listbox } = selectParts(host);
    if (listbox) clearPlacement(listbox);
}

function datePickerPopup(host) {
    return host.querySelector('fluent-anchored-region');
}

/**
 * While shown, the calendar's anchored region uses fixed placement, so a scrolling or clipping
 * ancestor cannot cut it off, and is laid out again against its field.
 */
function placeDatePickerPopup(host) {
    const popup = datePickerPopup(host);
    if (!popup || popup.hasAttribute('fixed-placement')) return;
    popup.setAttribute('fixed-placement', '');
    popup.update?.();
}

/** Watches the date picker inside host so its calendar popup is placed whenever it is shown. */
export function observeDatePickerPopup(host) {
    if (!host) return;
    unwatch(host);
    const state = watch(host, () => {
        if (state.shown) placeDatePickerPopup(host);
    });
    state.shown = false;
}

export function showDatePickerPopup(host) {
    const state = host && popupStates.get(host);
    if (!state) return;
    state.shown = true;
    host.classList.add('neo-datepicker-open');
    state.update();
}

export function hideDatePickerPopup(host) {
    const state = host && popupStates.get(host);
    if (!state) return;
    state.shown = false;
    host.classList.remove('neo-datepicker-open');
    const popup = datePickerPopup(host);
    if (popup) popup.removeAttribute('fixed-placement');
}

export function disposeDatePickerPopup(host) {
    if (!host) return;
    unwatch(host);
    host.classList.remove('neo-datepicker-open');
}
