// Seeds CrossAndroid once: three rows with show "yes", inserted out of their "order", each with an
// icon file, and one row with show "no". The files live in this checkout's server/files, so rows
// whose icons are gone (another checkout seeded the database) are seeded again.
const fs = require('fs');
const config = require('./config.json');

const headers = { 'X-Parse-Application-Id': config.appId, 'X-Parse-Master-Key': config.masterKey };

async function call(method, path, body, type = 'application/json') {
  const response = await fetch(config.serverURL + path, { method, headers: { ...headers, 'Content-Type': type }, body });
  if (!response.ok) throw new Error(`${method} ${path}: ${response.status} ${await response.text()}`);
  return response.json();
}

const rows = [
  { order: 2, show: 'yes', url: '1000000002', title: 'Promoted Game Two', time: 12, icon: 'icon2.png' },
  { order: 3, show: 'yes', url: '1000000003', title: 'Promoted Game Three', time: 24, icon: 'icon3.png' },
  { order: 0, show: 'no', url: '1000000009', title: 'Hidden Game', time: 1, icon: 'icon1.png' },
  { order: 1, show: 'yes', url: '1000000001', title: 'Promoted Game One', time: 6, icon: 'icon1.png' },
];

(async () => {
  const { results } = await call('GET', '/classes/CrossAndroid');
  const icons = await Promise.all(results.map(row => fetch(row.icon.url)));
  if (results.length > 0 && icons.every(icon => icon.ok)) return console.log('CrossAndroid already seeded');
  for (const row of results) await call('DELETE', `/classes/CrossAndroid/${row.objectId}`);
  for (const row of rows) {
    const file = await call('POST', `/files/${row.icon}`, fs.readFileSync(`${__dirname}/${row.icon}`), 'image/png');
    await call('POST', '/classes/CrossAndroid', JSON.stringify({ ...row, icon: { __type: 'File', name: file.name } }));
  }
  console.log(`CrossAndroid seeded with ${rows.length} rows`);
})().catch(error => { console.error(error.message); process.exit(1); });
