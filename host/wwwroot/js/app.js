// The app's script: the functions that Tarantula_MAUI.Models.Invoke calls, and searchTable.
(function () {
    const byId = id => document.getElementById(id);
    let isCreateChart = true;

    window.addClassToElement = (id, cls) => byId(id)?.classList.add(cls);
    window.removeClassFromElement = (id, cls) => byId(id)?.classList.remove(cls);
    window.isHasClassFromElement = (id, cls) => !!byId(id)?.classList.contains(cls);
    window.simulateAnchorClick = id => byId(id)?.click();
    window.focusElement = el => el?.focus();
    window.changeIsCreateChartVarible = () => { isCreateChart = true; };

    window.toastAlert = (title, message, type) => {
        const area = byId('toastArea');
        const toast = document.createElement('div');
        toast.className = `toast text-bg-${type} border-0`;
        toast.setAttribute('role', 'alert');
        const body = document.createElement('div');
        body.className = 'toast-body';
        const strong = document.createElement('strong');
        strong.textContent = title;
        body.append(strong, document.createElement('br'), message ?? '');
        toast.append(body);
        area.append(toast);
        toast.addEventListener('hidden.bs.toast', () => toast.remove());
        new bootstrap.Toast(toast, { delay: 4000 }).show();
    };

    window.downloadFile = (fileName, base64) => {
        const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
        const link = document.createElement('a');
        link.href = URL.createObjectURL(new Blob([bytes]));
        link.download = fileName;
        link.click();
        URL.revokeObjectURL(link.href);
    };

    // Lets the user drag the right edge of each header cell to resize its column.
    window.makeTableResize = tableId => {
        const table = byId(tableId)?.querySelector('table') ?? byId(tableId);
        table?.querySelectorAll('th').forEach(th => {
            if (th.querySelector('.col-resizer')) return;
            const grip = document.createElement('span');
            grip.className = 'col-resizer';
            grip.addEventListener('mousedown', e => {
                const startX = e.pageX, startWidth = th.offsetWidth;
                const move = ev => { th.style.width = Math.max(30, startWidth + ev.pageX - startX) + 'px'; };
                const up = () => { document.removeEventListener('mousemove', move); document.removeEventListener('mouseup', up); };
                document.addEventListener('mousemove', move);
                document.addEventListener('mouseup', up);
                e.preventDefault();
            });
            th.style.position = 'relative';
            th.append(grip);
        });
    };

    window.removeSelectedClassFromAllRows = table => table?.querySelectorAll('tr.selected').forEach(r => r.classList.remove('selected'));

    window.showContextMenu = (x, y) => {
        const menu = byId('contextMenu');
        if (!menu) return;
        Object.assign(menu.style, { display: 'block', position: 'fixed', left: x + 'px', top: y + 'px' });
        document.addEventListener('click', () => { menu.style.display = 'none'; }, { once: true });
    };

    // Shows only the rows of the table with a cell that holds the search box's value (a row's own
    // text runs its cells together), also the rows the table draws or redraws afterwards (lazily
    // drawn tables add and reuse rows as they scroll).
    window.searchTable = tableId => {
        const text = (byId('searchInput')?.value ?? '').toLowerCase();
        const table = byId(tableId);
        if (!table) return;
        const apply = () => table.querySelectorAll('tbody tr').forEach(row => {
            row.style.display = !text || [...row.cells].some(cell => cell.textContent.toLowerCase().includes(text)) ? '' : 'none';
        });
        apply();
        table.searchObserver?.disconnect();
        table.searchObserver = new MutationObserver(apply);
        table.searchObserver.observe(table, { childList: true, subtree: true, characterData: true });
    };
    window.searchOverview = () => window.searchTable('UR-Overview');

    const palette = ['#4e79a7', '#f28e2b', '#e15759', '#76b7b2', '#59a14f', '#edc948', '#b07aa1', '#ff9da7', '#9c755f', '#bab0ac'];
    const svgNs = 'http://www.w3.org/2000/svg';
    const svg = (name, attrs, text) => {
        const el = document.createElementNS(svgNs, name);
        Object.entries(attrs).forEach(([k, v]) => el.setAttribute(k, v));
        if (text !== undefined) el.textContent = text;
        return el;
    };

    // Draws one horizontal bar per {Type, Count} entry, scaled to the largest count.
    window.createBarChart = (elementId, json) => {
        const target = byId(elementId);
        if (!target) return;
        const data = JSON.parse(json);
        const max = Math.max(1, ...data.map(d => d.Count));
        const rowHeight = 26, labelWidth = 250, barWidth = 260;
        const chart = svg('svg', { width: '100%', viewBox: `0 0 ${labelWidth + barWidth + 50} ${data.length * rowHeight + 4}`, class: 'bar-chart' });
        data.forEach((d, i) => {
            const y = i * rowHeight + 2;
            chart.append(svg('text', { x: labelWidth - 6, y: y + 16, 'text-anchor': 'end', 'font-size': 12 }, d.Type));
            chart.append(svg('rect', { x: labelWidth, y: y + 3, height: rowHeight - 8, width: barWidth * d.Count / max, fill: palette[i % palette.length] }));
            chart.append(svg('text', { x: labelWidth + barWidth * d.Count / max + 4, y: y + 16, 'font-size': 12 }, d.Count));
        });
        target.replaceChildren(chart);
        isCreateChart = false;
    };

    // Draws a ring with one arc per {Type, Count} entry and the total in its middle.
    window.createDonutChart = (elementId, json, total) => {
        const target = byId(elementId);
        if (!target) return;
        const data = JSON.parse(json).filter(d => d.Count > 0);
        const sum = data.reduce((s, d) => s + d.Count, 0);
        const r = 60, c = 2 * Math.PI * r;
        const chart = svg('svg', { width: '100%', viewBox: '0 0 360 170', class: 'donut-chart' });
        let offset = 0;
        data.forEach((d, i) => {
            const length = c * d.Count / sum;
            chart.append(svg('circle', { cx: 85, cy: 85, r, fill: 'none', stroke: palette[i % palette.length], 'stroke-width': 28,
                'stroke-dasharray': `${length} ${c - length}`, 'stroke-dashoffset': -offset, transform: 'rotate(-90 85 85)' }));
            chart.append(svg('rect', { x: 175, y: 20 + i * 22, width: 12, height: 12, fill: palette[i % palette.length] }));
            chart.append(svg('text', { x: 193, y: 31 + i * 22, 'font-size': 12 }, `${d.Type}: ${d.Count}`));
            offset += length;
        });
        if (!data.length) chart.append(svg('circle', { cx: 85, cy: 85, r, fill: 'none', stroke: '#e5e5e5', 'stroke-width': 28 }));
        chart.append(svg('text', { x: 85, y: 91, 'text-anchor': 'middle', 'font-size': 18, 'font-weight': 'bold', class: 'donut-total' }, total));
        target.replaceChildren(chart);
        isCreateChart = false;
    };
})();
